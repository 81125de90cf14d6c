/*
 * Tracks one player's race time, lap times and leaderboard position. Update adds frame time only
 * while the state is Race and the race is unfinished. IncreaseLapCount derives each lap's time
 * from the running race time, so it must be called when a lap ends. FastestLap returns -1 when no
 * lap is recorded, and LeaderboardPosition stays -1 until set.
 */
using System.Collections.Generic;

namespace PlayerLogic
{
    public class PlayerStats
    {
        private float raceTime;

        public int LeaderboardPosition { get; internal set; } // updated by Race
        public List<float> LapTimes { get; private set; }

        public float RaceTime
        {
            get { return this.raceTime; }
            internal set { this.raceTime = value; }
        }

        public float FastestLap
        {
            get
            {
                if (this.LapTimes.Count == 0)
                    return -1;

                float bestTime = float.MaxValue;

                foreach (float lapTime in LapTimes)
                {
                    if (lapTime < bestTime)
                        bestTime = lapTime;
                }

                return bestTime;
            }
        }

        public int LapsCompleted
        {
            get
            {
                return LapTimes.Count;
            }
        }

        public PlayerStats()
        {
            LapTimes = new List<float>();
            LeaderboardPosition = -1;
        }

        public void Update(float deltaTime, RaceState currentState, bool raceFinished)
        {
            if (currentState == RaceState.Race && !raceFinished)
            {
                this.raceTime += deltaTime;
            }
        }

        internal void IncreaseLapCount()
        {
            float prevTime = 0;
            foreach (float lapTime in LapTimes)
                prevTime += lapTime;

            // Lap time is race time minus all earlier laps. For example, a race time of 95 with
            // laps of 40 and 42 records 13.
            float thisTime = this.raceTime - prevTime;
            LapTimes.Add(thisTime);
        }

    }
}
