/*
 * Makes display names for computer racers: either a random pairing of one of 17 prefixes with one
 * of 18 first names, or a fixed challenger name for each car class.
 */
using System;
using Shared.GUI2D;
using Shared.Graphics;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;


namespace MiniRaceSetupInfo
{
	public class MiniRaceUtils
	{
		private static string[] AIPlayerPrefixes = new string[] {
			"Super", "Dangerous", "Daring", "Fat", "Fast", "Furious", "Devil", "Beatiful",
			"Crusher", "Awesome", "Smart", "Skinny", "Big", "Little", "Speedy", "Flying", "Posh"};
		private static string[] AIPlayerNames = new string[] {
			"Max", "Mike", "Joe", "Nick", "Rick", "Edd", "Phil", "Stella", "Lady",
			"Maggie", "Iain", "Donald", "Billy", "Bob", "Becky", "Annie", "Luc", "Tony"};

		private static Random random = new Random();

		public static string PickUpRandomAIPlayerName() 
		{
			// Random name
			int playerPrefixIndex = random.Next(AIPlayerPrefixes.Length);
			// Both indexes come independently from one shared generator, giving 306 combinations,
			// so two calls can return the same name.
			int playerNameIndex = random.Next(AIPlayerNames.Length);
			string playerNamePrefix = AIPlayerPrefixes[playerPrefixIndex];
			string playerName = AIPlayerNames[playerNameIndex];
			return playerNamePrefix + " " + playerName;
		}
		/// <summary>
		/// AnyCar and any other value not listed keep the default Challenger.
		/// </summary>
		public static string PickUpChallengerName(ClassLimitation classLimitation) 
		{
			string playerName = "Challenger";
			switch (classLimitation)
			{
				case ClassLimitation.ClassC:
					playerName = "Bettle Crusher";
					break;
				case ClassLimitation.ClassB:
					playerName = "Fast Adonis";
					break;
				case ClassLimitation.ClassA:
					playerName = "Mr Lightning";
					break;
			}

			return playerName;
		}
	}
}
