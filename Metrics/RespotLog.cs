/*
 * Records a player's move from an old position to a new one at a given time, written as one
 * metrics line through ASCIIFileIOHelper.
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
    public class RespotLog : IEventLog
    {
        public int playerIndex;
        public float time;
        public Vector3 oldPosition;
        public Vector3 newPosition;

        public int PlayerIndex
        {
            get { return playerIndex; }
        }
        public float Time
        {
            get { return time; }
        }
        /// <summary>
        /// Position reports newPosition, where the player ended up, not oldPosition.
        /// </summary>
        public Vector3 Position
        {
            get { return newPosition; }
        }

        public RespotLog(int playerIndex, float time, Vector3 oldPos, Vector3 newPos)
        {
            this.playerIndex = playerIndex;
            this.time = time;
            this.oldPosition = oldPos;
            this.newPosition = newPos;
        }

        public virtual string WriteToLine()
        {
            // After the runtime type name, playerIndex and time, the line writes newPosition
            // before oldPosition, the reverse of the constructor's argument order.
            string line = ASCIIFileIOHelper.StartLine(this.GetType().ToString());

            line = ASCIIFileIOHelper.AddPropertyValue(line, "playerIndex", playerIndex.ToString());
            line = ASCIIFileIOHelper.AddPropertyValue(line, "time", time.ToString());
            line = ASCIIFileIOHelper.AddPropertyValue(line, "newPosition", newPosition.ToString());
            line = ASCIIFileIOHelper.AddPropertyValue(line, "oldPosition", oldPosition.ToString());

            line = ASCIIFileIOHelper.FinishLine(line);

            return line;
        }

        public virtual bool ReadFromLine(string line)
        {
            return false;
        }
    }
}
