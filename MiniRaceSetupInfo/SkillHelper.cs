namespace MiniRaceSetupInfo {
	public class SkillHelper {
		/// <summary>
		/// Converts the AI difficulty to a skill level
		/// </summary>
		/// <returns></returns>
		public static float GetSkill(AIDifficulty difficulty) {
			// Any value outside the four cases yields a skill of 0.
			float skill = 0.0f;
			switch (difficulty) {
				case AIDifficulty.Easy:
					skill = 0.2f;
					break;
				case AIDifficulty.Medium:
					skill = 0.5f;
					break;
				case AIDifficulty.Hard:
					skill = 0.8f;
					break;
				// NoAI maps to the highest skill, 1.0, above Hard.
				case AIDifficulty.NoAI:
					skill = 1.0f;
					break;
			}

			return skill;
		}

	}
}
