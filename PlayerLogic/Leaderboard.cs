/*
 * Ranks every player of the PlayerManager at most once per TimeToUpdateLeaderboard seconds and
 * writes the rank into each player's Stats.LeaderboardPosition, counting from zero. Finished
 * players come first, ordered by race time, and the players still racing follow, ordered by race
 * progress. A change of rank is logged as a metrics event before it is stored, so a player whose
 * rank is unchanged produces no event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PlayerLogic
{
    /// <summary>
    /// Used to determine the position of players based on their laps and progress along the track.
    /// </summary>
    public class Leaderboard
    {
        private PlayerManager playerManager;
        /// <summary>
        /// Accumulates frame time between rankings; it is set back to zero rather than reduced, so
        /// time past the threshold is dropped.
        /// </summary>
        private float timeSinceLastUpdate = 0.0f;
        
        /// <summary>
        /// Both lists are cleared and refilled on each ranking; capacity 8 is only an initial size
        /// and grows if more players exist.
        /// </summary>
        private List<Player> finishedPlayers = new List<Player>(8);
        private List<Player> nonFinishedPlayers = new List<Player>(8);

        public const float TimeToUpdateLeaderboard = 0.1f;

        public Leaderboard(PlayerManager playerManager)
        {
            this.playerManager = playerManager;
        }

        public void Update(float deltaTime)
        {
            timeSinceLastUpdate += deltaTime;
            if (timeSinceLastUpdate < TimeToUpdateLeaderboard)
                return;
            timeSinceLastUpdate = 0.0f;

            finishedPlayers.Clear();
            nonFinishedPlayers.Clear();
            Player[] players = playerManager.Players;
            foreach (Player p in players)
            {
                if (p.RaceFinished)
                    finishedPlayers.Add(p);
                else
                    nonFinishedPlayers.Add(p);
            }

            // Ascending race time, so the fastest finisher gets index 0. List.Sort is not stable,
            // so players with equal values may swap order between rankings.
            finishedPlayers.Sort(delegate(Player a, Player b)
            {
                if (a.Stats.RaceTime < b.Stats.RaceTime)
                    return -1;
                else if (a.Stats.RaceTime > b.Stats.RaceTime)
                    return 1;
                else
                    return 0;
            });

            // Descending ProgressInRace, so the player furthest along the race ranks first among
            // those still racing.
            nonFinishedPlayers.Sort(delegate(Player a, Player b)
            {
                if (a.ProgressInRace > b.ProgressInRace)
                    return -1;
                else if (a.ProgressInRace < b.ProgressInRace)
                    return 1;
                else
                    return 0;
            });

            int numFinished = finishedPlayers.Count;
            int numNonFinished = nonFinishedPlayers.Count;
            for (int i = 0; i < numFinished; ++i)
            {
                if (finishedPlayers[i].Stats.LeaderboardPosition != i)
                {
                    Metrics.LeaderboardPosChangeLog logPos = new Metrics.LeaderboardPosChangeLog(finishedPlayers[i].Index,
                        finishedPlayers[i].Position, playerManager.RaceTime, finishedPlayers[i].Stats.LeaderboardPosition, i);
                    Metrics.MetricsManager.Instance.AddEventLog(logPos);

                    finishedPlayers[i].Stats.LeaderboardPosition = i;
                }
            }
            // Non-finishers are offset by the finisher count: with 2 finished, the leading racer
            // still on track gets position 2.
            for (int i = 0; i < numNonFinished; ++i)
            {
                if (nonFinishedPlayers[i].Stats.LeaderboardPosition != (i + numFinished))
                {
                    Metrics.LeaderboardPosChangeLog logPos = new Metrics.LeaderboardPosChangeLog(nonFinishedPlayers[i].Index,
                        nonFinishedPlayers[i].Position, playerManager.RaceTime, nonFinishedPlayers[i].Stats.LeaderboardPosition, (i + numFinished));
                    Metrics.MetricsManager.Instance.AddEventLog(logPos);

                    nonFinishedPlayers[i].Stats.LeaderboardPosition = (i + numFinished);
                }
            }
        }
    }
}
