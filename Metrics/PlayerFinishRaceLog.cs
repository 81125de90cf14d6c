/*
 * Records a player finishing the race, with race time, location and a flag marking the result as
 * fake. The record is written as one metrics line through ASCIIFileIOHelper.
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
    public class PlayerFinishRaceLog : IEventLog
    {
        public int playerIndex;
        public float raceTime;
        public Vector3 location;
        /// <summary>
        /// Written through bool.ToString, so it appears as "True" or "False" in the file.
        /// </summary>
        public bool isFakeResult;

        public int PlayerIndex
        {
            get { return playerIndex; }
        }
        public float Time
        {
            get { return raceTime; }
        }
        public Vector3 Position
        {
            get { return location; }
        }

        public PlayerFinishRaceLog(int playerIndex, Vector3 location, float raceTime, bool isFake)
        {
            this.playerIndex = playerIndex;
            this.raceTime = raceTime;
            this.location = location;
            this.isFakeResult = isFake;
        }

        public virtual string WriteToLine()
        {
            // Line order is the runtime type name, then playerIndex, raceTime, location and
            // isFakeResult. The location text comes from Vector3.ToString.
            string line = ASCIIFileIOHelper.StartLine(this.GetType().ToString());

            line = ASCIIFileIOHelper.AddPropertyValue(line, "playerIndex", playerIndex.ToString());
            line = ASCIIFileIOHelper.AddPropertyValue(line, "raceTime", raceTime.ToString());
            line = ASCIIFileIOHelper.AddPropertyValue(line, "location", location.ToString());
            line = ASCIIFileIOHelper.AddPropertyValue(line, "isFakeResult", isFakeResult.ToString());

            line = ASCIIFileIOHelper.FinishLine(line);

            return line;
        }

        public virtual bool ReadFromLine(string line)
        {
            return false;
        }
    }
}
