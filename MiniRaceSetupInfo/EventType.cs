/*
 * Kinds of race event; quick races leave season progress untouched.
 */
namespace MiniRaceSetupInfo {
	public	enum EventType {
		QuickRace, ChampionshipRace, ChallengeRace
	};
}
