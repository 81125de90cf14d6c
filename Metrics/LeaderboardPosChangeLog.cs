/*
 * Records one player's move from one leaderboard position to another, with the race time and
 * location at that moment, and turns it into one metrics line through ASCIIFileIOHelper. The line
 * starts with the runtime type name from GetType, so it reads "Metrics.LeaderboardPosChangeLog"
 * here, and a subclass would write its own name instead.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Metrics
{
    public class LeaderboardPosChangeLog : IEventLog
    {
        public int playerIndex;
        public Vector3 location;
        public float time;
        public int prevLeaderboardPos;
        public int newLeaderboardPos;

        public int PlayerIndex
        {
            get { return playerIndex; }
        }
        public float Time
        {
            get { return time; }
        }
        public Vector3 Position
        {
            get { return location; }
        }

        /// <summary>
        /// Takes location before time, the reverse of their order in the written line. The prevPos
        /// and newPos values are stored as given.
        /// </summary>
        public LeaderboardPosChangeLog(int playerIndex, Vector3 location, float time, int prevPos, int newPos)
        {
            this.playerIndex = playerIndex;
            this.time = time;
            this.location = location;
            this.prevLeaderboardPos = prevPos;
            this.newLeaderboardPos = newPos;
        }

        public virtual string WriteToLine()
        {
            // Properties follow in a fixed order: playerIndex, time, location, prevLeaderboardPos,
            // then newLeaderboardPos.
            string line = ASCIIFileIOHelper.StartLine(this.GetType().ToString());

            line = ASCIIFileIOHelper.AddPropertyValue(line, "playerIndex", playerIndex.ToString());
            line = ASCIIFileIOHelper.AddPropertyValue(line, "time", time.ToString());
            line = ASCIIFileIOHelper.AddPropertyValue(line, "location", location.ToString());
            line = ASCIIFileIOHelper.AddPropertyValue(line, "prevLeaderboardPos", prevLeaderboardPos.ToString());
            line = ASCIIFileIOHelper.AddPropertyValue(line, "newLeaderboardPos", newLeaderboardPos.ToString());

            line = ASCIIFileIOHelper.FinishLine(line);

            return line;
        }

        public virtual bool ReadFromLine(string line)
        {
            return false;
        }
    }
}
