/*
 * Records a player completing a lap, with the lap number and lap time alongside the overall race
 * time and location. The record is written as one metrics line through ASCIIFileIOHelper.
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
    public class PlayerFinishLapLog : IEventLog
    {
        public int playerIndex;
        public float raceTime;
        public Vector3 location;
        public int lapNumber;
        public float lapTime;

        public int PlayerIndex
        {
            get { return playerIndex; }
        }
        /// <summary>
        /// Time reports the race clock, so lapTime appears only in its field and in the written
        /// line.
        /// </summary>
        public float Time
        {
            get { return raceTime; }
        }
        public Vector3 Position
        {
            get { return location; }
        }

        /// <summary>
        /// Arguments are stored as given. Location comes before raceTime here, while the line
        /// writes raceTime first.
        /// </summary>
        public PlayerFinishLapLog(int playerIndex, Vector3 location, float raceTime, int lapNumber, float lapTime)
        {
            this.playerIndex = playerIndex;
            this.raceTime = raceTime;
            this.location = location;
            this.lapNumber = lapNumber;
            this.lapTime = lapTime;
        }

        public virtual string WriteToLine()
        {
            // The line opens with the runtime type name, "Metrics.PlayerFinishLapLog", followed by
            // playerIndex, raceTime, location, lapNumber and lapTime.
            string line = ASCIIFileIOHelper.StartLine(this.GetType().ToString());

            line = ASCIIFileIOHelper.AddPropertyValue(line, "playerIndex", playerIndex.ToString());
            line = ASCIIFileIOHelper.AddPropertyValue(line, "raceTime", raceTime.ToString());
            line = ASCIIFileIOHelper.AddPropertyValue(line, "location", location.ToString());
            line = ASCIIFileIOHelper.AddPropertyValue(line, "lapNumber", lapNumber.ToString());
            line = ASCIIFileIOHelper.AddPropertyValue(line, "lapTime", lapTime.ToString());

            line = ASCIIFileIOHelper.FinishLine(line);

            return line;
        }

        public virtual bool ReadFromLine(string line)
        {
            return false;
        }
    }
}
