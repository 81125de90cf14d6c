/*
 * The common shape of every metrics record: which player, when and where, plus conversion to and
 * from the single text line that MetricsManager writes out.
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
    public interface IEventLog
    {
        int PlayerIndex { get; }
        float Time { get; }
        Vector3 Position { get; }

        string WriteToLine();
        bool ReadFromLine(string line);
    }
}
