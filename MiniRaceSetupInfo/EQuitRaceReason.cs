namespace	MiniRaceSetupInfo {
	public enum EQuitRaceReason {
		/// <summary>
		/// Only RaceFinished triggers the points and money updates.
		/// </summary>
		RaceFinished,
		ExitFromMenu,
		ControllerDisconnection,
		OtherXBoxIssue,
		/// <summary>
		/// The front end tells these apart on return (FrontEndState.Activate); no race writes them yet.
		/// </summary>
		EndRequested,
		Disqualified,
	};
}
