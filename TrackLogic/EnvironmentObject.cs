/*
 * Holds a single settable 3D position and nothing else.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace TrackLogic
{
    public class EnvironmentObject
    {
        public Vector3 Position { get; set; }
    }
}
