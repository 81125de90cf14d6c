using Shared.GUI2D;
using Microsoft.Xna.Framework.Graphics;

namespace MiniRaceSetupInfo
{
	/// <summary>
	/// Stores info about the finishing of a race. Was used in the profile, it should be deleted
	/// </summary>
	public class RaceResultsInfo
	{
		/// <summary>
		/// -1 means no finishing position was recorded.
		/// </summary>
		public RaceResultsInfo()
		{
			QuitReason = EQuitRaceReason.ExitFromMenu;
			SeasonModeRace = false;
			PlayerFinishingPos = -1;
		}

		public EQuitRaceReason QuitReason { get; set; }
		public bool SeasonModeRace { get; set; }
		public int PlayerFinishingPos { get; set; }
		public float BestLapTime = 0f;
		public float TotalRaceLength = 0f;
	}

	
}
