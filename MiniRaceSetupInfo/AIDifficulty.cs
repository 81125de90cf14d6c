/*
 * Names the AI difficulty levels, Easy to Hard, plus NoAI.
 */
namespace MiniRaceSetupInfo {
	public enum AIDifficulty {
		Easy, 
		Medium, 
		Hard,
		NoAI
	};
}
