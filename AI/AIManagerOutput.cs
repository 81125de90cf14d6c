using MiniRaceSetupInfo;

namespace AI
{
	/// <summary>
	/// This contains all the information the AI returns after evaluating all the players
	/// Position, Direction to follow, buttons pressed, etc...
	/// </summary>
	public class AIManagerOutput
	{
		/// <summary>
		/// For each player the AI returns this information
		/// It contains position, buttons and direction of each player
		/// </summary>
		public AIPlayerOutput[] playerOutputs;

		/// <summary>
		/// Slots are made once, one per player, and Reset reuses them rather than reallocating.
		/// </summary>
		public AIManagerOutput(RaceSetupInfo setupInfo)
		{
			playerOutputs = new AIPlayerOutput[setupInfo.NumberOfPlayers];
			for (int i = 0; i < setupInfo.NumberOfPlayers; ++i)
			{
				playerOutputs[i] = new AIPlayerOutput();
			}
		}

		public void Reset()
		{
			foreach (AIPlayerOutput output in playerOutputs)
			{
				output.Reset();
			}
		}
	}
}
