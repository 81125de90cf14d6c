using Microsoft.Xna.Framework;
using Shared.Utils;
using TrackLogic;
using MiniRaceSetupInfo;

namespace AI
{
	/// <summary>
	/// This contains all the information the Game must fill in before asking the AI to return actions.
	/// Player position, directions, vehicle type, etc...
	/// </summary>
	public class AIManagerInput
	{
		/// <summary>
		/// Last deltaTime in seconds.
		/// </summary>
		public float deltaTime;
		/// <summary>
		/// For each player a different Input class is given containing racetrack (ideal) position, the position, etc...
		/// </summary>
		public AIPlayerInput[] playerInputs;

		/// <summary>
		/// Allocates one input per player up front. The game fills these in place before each AI
		/// update.
		/// </summary>
		public AIManagerInput(RaceSetupInfo setupInfo)
		{
			playerInputs = new AIPlayerInput[setupInfo.NumberOfPlayers];
			for (int i = 0; i < setupInfo.NumberOfPlayers; ++i)
			{
				playerInputs[i] = new AIPlayerInput();
			}
		}

		public void Reset()
		{
			// Clears the frame time as well as each player's input.
			deltaTime = 0;
			foreach (AIPlayerInput input in playerInputs)
			{
				input.Reset();
			}
		}
	}
}
