/*
 * Holds one sample of a player's state at a given time: position, orientation, velocity and race
 * progress. MetricsManager keeps these samples in their own capped list, apart from other events,
 * and writes them only when DumpUpdateLogs is set.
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
    public class UpdatePlayerLog : IEventLog
    {
        // logged items
        public int playerIndex;
        public float time;
        public Vector3 pos;
        public Quaternion ori;
        public Vector3 vel;
        public float raceProgress;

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
            get { return pos; }
        }

        public UpdatePlayerLog(int playerIndex, float time, Vector3 pos, Quaternion ori, Vector3 vel, float raceProgress)
        {
            this.playerIndex = playerIndex;
            this.time = time;
            this.pos = pos;
            this.ori = ori;
            this.vel = vel;
            this.raceProgress = raceProgress;
        }

        public virtual string WriteToLine()
        {
            // Unlike the other logs, this starts with the fixed text "UpdatePlayerLog", without
            // the namespace. Any subclass writes the same prefix, where GetType would give a
            // different one.
            string line = ASCIIFileIOHelper.StartLine("UpdatePlayerLog");

            line = ASCIIFileIOHelper.AddPropertyValue(line, "playerIndex", playerIndex.ToString());
            line = ASCIIFileIOHelper.AddPropertyValue(line, "time", time.ToString());
            // raceProgress is written before pos, ori and vel, which is not the field order.
            line = ASCIIFileIOHelper.AddPropertyValue(line, "raceProgress", raceProgress.ToString());
            line = ASCIIFileIOHelper.AddPropertyValue(line, "pos", pos.ToString());
            line = ASCIIFileIOHelper.AddPropertyValue(line, "ori", ori.ToString());
            line = ASCIIFileIOHelper.AddPropertyValue(line, "vel", vel.ToString());

            line = ASCIIFileIOHelper.FinishLine(line);

            return line;
        }

        public virtual bool ReadFromLine(string line)
        {
            return false;
        }
    }
}
