/*
 * Captures how one player was set up, copying name, human flag, input type and vehicle from a
 * PlayerDesc, and writes them as one metrics line. The record has no time or position of its own,
 * so Time is 0 and Position is Vector3.Zero.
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
    public class PlayerSetupLog : IEventLog
    {
        public int playerIndex;

        public string name;
        public bool isHumanPlayer;
        public InputType inputType;
        public string vehicle;

        public int PlayerIndex
        {
            get { return playerIndex; }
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
        /// Index is supplied by the caller and is separate from anything in desc. The desc values
        /// are copied here, so later reassignments on desc do not reach this log.
        /// </summary>
        public PlayerSetupLog(PlayerDesc desc, int index)
        {
            this.playerIndex = index;

            this.name = desc.Name;
            this.isHumanPlayer = desc.IsHumanPlayer;
            this.inputType = desc.InputType;
            this.vehicle = desc.VehicleName;
        }

        public virtual string WriteToLine()
        {
            string line = ASCIIFileIOHelper.StartLine(this.GetType().ToString());

            line = ASCIIFileIOHelper.AddPropertyValue(line, "playerIndex", playerIndex.ToString());

            // A null name or vehicle concatenates as empty text, giving "name: ".
            line = ASCIIFileIOHelper.AddPropertyValue(line, "name", name);
            line = ASCIIFileIOHelper.AddPropertyValue(line, "isHumanPlayer", isHumanPlayer.ToString());
            line = ASCIIFileIOHelper.AddPropertyValue(line, "vehicle", vehicle);
            
            // The enum is written as its number followed by its name in parentheses. It comes last
            // in the line, although the field is declared before vehicle.
            string inputTypeStr = ((int)inputType).ToString() + " (" + inputType.ToString() + ")";
            line = ASCIIFileIOHelper.AddPropertyValue(line, "inputType", inputTypeStr);

            line = ASCIIFileIOHelper.FinishLine(line);

            return line;
        }

        public virtual bool ReadFromLine(string line)
        {
            return false;
        }
    }
}
