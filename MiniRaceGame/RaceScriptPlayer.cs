/*
 * Tunes each AI racer's skill from race script settings so that its gap to player 0 follows a
 * planned course over the race. For each player, the script gives a distance to player 0 at the
 * start and at the end. UpdateAI blends these by the AI's race progress, compares the result with
 * the real gap in total length raced, and moves skill up or down from the initial skill. Player 0
 * is held at the setup's initial skill. Skills are read back through GetPlayerSkill, and
 * DebugRender draws each AI's target point and a skill gauge using the same distance helpers.
 */
using Microsoft.Xna.Framework;
using TrackLogic;
using PlayerLogic;
using RaceScriptTool;
using Shared.Graphics;


namespace MiniRaceGame
{
    public class RaceScriptPlayer
    {
        private MiniRace race;
        private RaceScriptInfo raceScriptInfo;
        /// <summary>
        /// Indexed like the player manager but sized from setup, so the manager's player count must
        /// not exceed the setup count.
        /// </summary>
        private float[] skills;
        private float[] velocities;

        public bool DebugRenderEnabled { get; set; }

        public RaceScriptPlayer(MiniRace race)
        {
            this.race = race;
            this.raceScriptInfo = race.DebugInfoManager.RaceScriptInfo;
            this.skills = new float[race.SetupInfo.NumberOfPlayers];
            this.velocities = new float[race.SetupInfo.NumberOfPlayers];

            // Every slot of the script's starting-skill array is overwritten with the setup value,
            // so the base skill in UpdateAI comes from setup.
            for (int i = 0; i < race.DebugInfoManager.RaceScriptInfo.PlayerInitialSkill.Length; i++)
            {
                race.DebugInfoManager.RaceScriptInfo.PlayerInitialSkill[i] = race.SetupInfo.InitialSkill;
            }
        }

        public void Release()
        {
            race = null;
            raceScriptInfo = null;
        }

        public void Update(float deltaTime)
        {
            // Nothing updates while the script is inactive; skills keep their last values, which
            // are zero until the first active update.
            if (!raceScriptInfo.Active)
            {
                return;
            }

            UpdateHuman(deltaTime, 0);

            // Index 0 is the human reference, and every other index is treated as an AI.
            for (int i = 1; i < race.PlayerManager.NumberOfPlayers; i++)
            {
                UpdateAI(deltaTime, i);
            }
        }

        public void DebugRender()
        {
            if (!DebugRenderEnabled)
            {
                return;
            }

            DrawHelper drawer = race.SetupInfo.Drawer;

            float skill = raceScriptInfo.PlayerInitialSkill[0];
            drawer.DrawTextLine("Initial Skill = " + skill.ToString());

            for (int i = 1; i < race.PlayerManager.NumberOfPlayers; i++)
            {
                float idealDistance = GetIdealDistanceOfAIToPlayer(i);
                float actualDistance = GetActualDistanceOfAIToPlayer(i);

                Player player = race.PlayerManager.GetPlayer(i);

                drawer.DrawTextLine("AI Player " + i + ". Skill = " + skills[i] + " / Velocity = " + velocities[i]);
                drawer.DrawTextLine("Ideal/Actual distance to player = " + idealDistance + " / " + actualDistance);
                drawer.DrawTextLine("Race progress = " + player.ProgressInRace);

                TrackPoint trackPoint = player.TrackPoint;
                // Built from the player's link and coordinates, so moving it leaves the player's
                // own track point where it is.
                TrackPoint aiTrackPoint = new TrackPoint(trackPoint.Link, trackPoint.U, trackPoint.V);

                float desiredDistanceOffset = idealDistance - actualDistance;
                // Clamped to 1000 either way so the marker moves at most that far. A positive
                // offset means the AI is behind its target, so the marker goes ahead of it.
                desiredDistanceOffset = MathHelper.Clamp(desiredDistanceOffset, -1000.0f, 1000.0f);

                if (desiredDistanceOffset > 0.0f)
                {
                    aiTrackPoint.MoveForwardInTrack(desiredDistanceOffset);
                }
                else
                {
                    aiTrackPoint.MoveBackwardInTrack(race.Track.TrackLogic, desiredDistanceOffset);
                }
                
                drawer.DrawLine(player.Position, aiTrackPoint.Pos, Color.White);
                drawer.DrawCircle(aiTrackPoint.Pos, Vector3.UnitY, 2.0f, 16, Color.White);

                // Let's draw a gauge with the AI skill
                Vector3 rectPos = player.Position + new Vector3(0.0f, 2.0f, 3.0f);
                // The red fill is 6 * skill wide from the left end of the 6-unit outline, so a
                // skill of 0.5 fills half of it; it sits 0.1 below the outline.
                float aiSkill = skills[i];

                Vector3[] rect = new Vector3[4];
                rect[0] = rectPos + new Vector3(-3.0f, 0.0f, -0.5f);
                rect[1] = rectPos + new Vector3( 3.0f, 0.0f, -0.5f);
                rect[2] = rectPos + new Vector3( 3.0f, 0.0f,  0.5f);
                rect[3] = rectPos + new Vector3(-3.0f, 0.0f,  0.5f);

                Vector3[] gauge = new Vector3[4];
                gauge[0] = rectPos + new Vector3(-3.0f,            -0.1f, -0.5f);
                gauge[1] = rectPos + new Vector3(-3.0f + 6.0f * aiSkill, -0.1f, -0.5f);
                gauge[2] = rectPos + new Vector3(-3.0f + 6.0f * aiSkill, -0.1f, 0.5f);
                gauge[3] = rectPos + new Vector3(-3.0f,            -0.1f,  0.5f);

                for (int j = 0; j < 4; j++)
                {
                    drawer.DrawLine(rect[j], rect[(j + 1) % 4], Color.White);
                }

                drawer.FillTriangle(new TriangleDesc(gauge[0], gauge[1], gauge[2], Color.Red));
                drawer.FillTriangle(new TriangleDesc(gauge[0], gauge[2], gauge[3], Color.Red));
            }
        }

        private void UpdatePlayerPosition(float deltaTime, int index)
        {
            Player player = race.PlayerManager.GetPlayer(index);

            TrackPoint trackPoint = player.TrackPoint;
            // Advances the player's own track point in place. Velocities are never written, so
            // they stay at zero.
            trackPoint.MoveForwardInTrack(deltaTime * velocities[index]);
            
            player.SetPosition(trackPoint.Pos, trackPoint.Link.Orientation);
        }

        private void UpdateHuman(float deltaTime, int index)
        {
            // The human's skill is reset to the setup value on every update.
            SetPlayerSkill(index, race.SetupInfo.InitialSkill);
        }

        private void UpdateAI(float deltaTime, int index)
        {
            Player aiPlayer = race.PlayerManager.GetPlayer(index);
            Player humanPlayer = race.PlayerManager.GetPlayer(0);

            float distanceToStart = raceScriptInfo.InitialDistance[index];
            float distanceToEnd = raceScriptInfo.FinalDistance[index];
            float initialSkill = raceScriptInfo.PlayerInitialSkill[index];

            float normalizedProgress = MathHelper.Clamp(aiPlayer.ProgressInRace, 0.0f, 1.0f);
            // A linear blend by progress clamped to 0..1. With a start distance of 50, an end
            // distance of -20 and progress 0.25, ideal = 0.75 * 50 + 0.25 * -20 = 32.5; positive
            // values mean the AI should be ahead.
            float idealDistanceToHuman = (1.0f - normalizedProgress) * distanceToStart + normalizedProgress * distanceToEnd;

            float aiTotalLengthRaced = aiPlayer.TotalLengthRaced;
            float humanTotalLengthRaced = humanPlayer.TotalLengthRaced;

            // Positive when the AI has covered more track than player 0.
            float actualDistanceToHuman = aiTotalLengthRaced - humanTotalLengthRaced;

            float desiredDistanceOffset = idealDistanceToHuman - actualDistanceToHuman;
            // With ideal 32.5 and actual -20 the offset is 52.5, and with
            // DistanceForMaxSkillOffset at 100 that becomes 0.525. Gaps beyond that distance clamp
            // to a full 1 or -1.
            float desiredOffsetNormalized = desiredDistanceOffset / raceScriptInfo.DistanceForMaxSkillOffset;

            desiredOffsetNormalized = MathHelper.Clamp(desiredOffsetNormalized, -1.0f, 1.0f);
            
            float skillOffset;

            // The positive and negative sides scale by separate maximums. For example, 0.525 times
            // a positive maximum of 0.2 adds 0.105, taking an initial skill of 0.5 to 0.605 before
            // the final clamp to 0..1.
            if (desiredOffsetNormalized >= 0.0f)
            {
                skillOffset = desiredOffsetNormalized * raceScriptInfo.MaxSkillPositiveOffset;
            }
            else
            {
                skillOffset = desiredOffsetNormalized * raceScriptInfo.MaxSkillNegativeOffset;
            }

            float skill = initialSkill + skillOffset;
            skill = MathHelper.Clamp(skill, 0.0f, 1.0f);
            SetPlayerSkill(index, skill);
        }

        public float GetPlayerSkill(int playerIndex)
        {
            // Indices outside the array get full skill, 1.
            if (playerIndex >= 0 && playerIndex < skills.Length)
            {
                return skills[playerIndex];
            }
            else
            {
                return 1.0f;
            }
        }

        private void SetPlayerSkill(int playerIndex, float skill)
        {
            skills[playerIndex] = skill;
        }

        private void SetPlayerVelocity(int playerIndex, float velocity)
        {
        }

        /// <summary>
        /// Same blend as in UpdateAI, exposed for DebugRender.
        /// </summary>
        public float GetIdealDistanceOfAIToPlayer(int playerIndex)
        {
            Player aiPlayer = race.PlayerManager.GetPlayer(playerIndex);

            float distanceToStart = raceScriptInfo.InitialDistance[playerIndex];
            float distanceToEnd = raceScriptInfo.FinalDistance[playerIndex];

            float normalizedProgress = MathHelper.Clamp(aiPlayer.ProgressInRace, 0.0f, 1.0f);
            return (1.0f - normalizedProgress) * distanceToStart + normalizedProgress * distanceToEnd;
        }

        /// <summary>
        /// Same gap as UpdateAI uses: the AI's length raced minus player 0's.
        /// </summary>
        public float GetActualDistanceOfAIToPlayer(int playerIndex)
        {
            Player aiPlayer = race.PlayerManager.GetPlayer(playerIndex);
            Player humanPlayer = race.PlayerManager.GetPlayer(0);

            float aiTotalLengthRaced = aiPlayer.TotalLengthRaced;
            float humanTotalLengthRaced = humanPlayer.TotalLengthRaced;

            return aiTotalLengthRaced - humanTotalLengthRaced;
        }
    }
}
