using System;

namespace MiniRaceSetupInfo {
	public class RaceSetupInfo {
		/// <summary>
		/// LoopTracks fills this with a single AI player.
		/// </summary>
		public PlayerDesc[] PlayerInfos;
		public String TrackFilename;
		public int TotalLaps;
		public UserProfile UserProfile;
		public ClassLimitation ClassLimitation;
		public EventType EventType;
		public AIDifficulty AIDifficulty;
		public float InitialSkill;
		public LoopTracks LoopingTracks;
	}

    public class RaceResultsInfo {
		public ViewCarData[] Vehicles;
		
		/// <summary>
		/// Defaults to 1, which is second place under the zero-based positions.
		/// </summary>
		public int PlayerFinishingPos = 1;
		
		public EQuitRaceReason QuitReason;
		
		public float BestLapTime = 0f;
		public float TotalRaceLength = 0f;

		public RaceResultsInfo() {
			// Results count as finished unless a quit reason is set.
			QuitReason = EQuitRaceReason.RaceFinished;
		}
	}
}
