/*
 * Summarizes a race's setup from a RaceSetupInfo: user profile name, track file, event type, class
 * limit, player and lap counts, and how many players are human. The record belongs to no single
 * player, time or place, so PlayerIndex is -1, Time is 0 and Position is Vector3.Zero. All of it
 * is written as one metrics line.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using Shared.Utils;
using Shared.Input;

using MiniRaceSetupInfo;

namespace Metrics
{
    public class RaceSetupLog : IEventLog
    {
        /// <summary>
        /// These fields are private, unlike those of the other logs, so outside code sees these
        /// values only in the written line.
        /// </summary>
        private string userName;
        private string track;
        private EventType eventType;
        private ClassLimitation classLimitation;
        private int numPlayers;
        private int numHumanPlayers;
        private int numLaps;

        public int PlayerIndex
        {
            get { return -1; }
        }
        public float Time
        {
            get { return 0f; }
        }
        public Vector3 Position
        {
            get { return Vector3.Zero; }
        }
        /// <summary>
        /// info.UserProfile and info.PlayerInfos must be non-null, or construction throws.
        /// numPlayers is copied from NumberOfPlayers, while numHumanPlayers is counted from
        /// PlayerInfos, so four entries with one human give 1.
        /// </summary>
        public RaceSetupLog(RaceSetupInfo info)
        {
            this.userName = info.UserProfile.Name;
            this.track = info.TrackFilename;
            this.eventType = info.EventType;
            this.classLimitation = info.ClassLimitation;
            this.numPlayers = info.NumberOfPlayers;
            this.numLaps = info.TotalLaps;

            this.numHumanPlayers = 0;
            foreach (PlayerDesc desc in info.PlayerInfos)
            {
                if (desc.IsHumanPlayer)
                {
                    this.numHumanPlayers++;
                }
            }
        }

        public virtual string WriteToLine()
        {
            string line = ASCIIFileIOHelper.StartLine(this.GetType().ToString());

            line = ASCIIFileIOHelper.AddPropertyValue(line, "userName", userName);
            line = ASCIIFileIOHelper.AddPropertyValue(line, "track", track);
            line = ASCIIFileIOHelper.AddPropertyValue(line, "numPlayers", numPlayers.ToString());
            line = ASCIIFileIOHelper.AddPropertyValue(line, "numHumanPlayers", numHumanPlayers.ToString());
            line = ASCIIFileIOHelper.AddPropertyValue(line, "numLaps", numLaps.ToString());
            
            // Both enums are written as their number followed by their name in parentheses. They
            // come after the counts and close the line, eventType first and then classLimitation.
            string eventTypeStr = ((int)eventType).ToString() + " (" + eventType.ToString() + ")";
            line = ASCIIFileIOHelper.AddPropertyValue(line, "eventType", eventTypeStr);

            string classLimitationStr = ((int)classLimitation).ToString() + " (" + classLimitation.ToString() + ")";
            line = ASCIIFileIOHelper.AddPropertyValue(line, "classLimitation", classLimitationStr);

            line = ASCIIFileIOHelper.FinishLine(line);

            return line;
        }

        public virtual bool ReadFromLine(string line)
        {
            return false;
        }
    }
}
