/*
 * Holds race script settings, filled with defaults by the constructor; the three float arrays each
 * start with eight entries.
 */
namespace RaceScriptTool
{
    public class RaceScriptInfo
    {
        public bool Active { get; set; }

        public float MaxSkillPositiveOffset { get; set; }

        public float MaxSkillNegativeOffset { get; set; }

        public float DistanceForMaxSkillOffset { get; set; }

        public float[] PlayerInitialSkill { get; set; }

        public float[] InitialDistance { get; set; }

        public float[] FinalDistance { get; set; }

        public RaceScriptInfo()
        {
            Active = true;
            MaxSkillPositiveOffset = 0.3f;
            MaxSkillNegativeOffset = 0.3f;
            DistanceForMaxSkillOffset = 100f;
            PlayerInitialSkill = new float[] { 0.5f, 0.5f, 0.5f, 0.5f, 0.5f, 0.5f, 0.5f, 0.5f };
            // Defaults fall by 25 per entry from 100 to -50, with the first two both 100.
            InitialDistance = new float[] { 100, 100, 75, 50, 25, 0, -25, -50 };
            // The first three are 0, then each entry drops by 10 down to -50.
            FinalDistance = new float[] { 0, 0, 0, -10, -20, -30, -40, -50 };
        }
    }
}
