/*
 * Holds three world-space corners and a fill colour for one triangle; the constructor copies each
 * argument into its matching public field.
 */
using Microsoft.Xna.Framework;

namespace Shared.Graphics
{
    /// <summary>
    /// A filled world-space triangle for DrawHelper.FillTriangle.
    /// </summary>
    public struct TriangleDesc
    {
        public Vector3 P0;
        public Vector3 P1;
        public Vector3 P2;
        public Color Color;

        public TriangleDesc(Vector3 p0, Vector3 p1, Vector3 p2, Color color)
        {
            P0 = p0;
            P1 = p1;
            P2 = p2;
            Color = color;
        }
    }
}
