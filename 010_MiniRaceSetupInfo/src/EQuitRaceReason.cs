namespace	MiniRaceSetupInfo {
	public enum EQuitRaceReason {
		/// <summary>
		/// Only RaceFinished triggers the points and money updates.
		/// </summary>
		RaceFinished,
		ExitFromMenu,
		ControllerDisconnection,
		OtherXBoxIssue,
	};
}
