/*
 * Holds a 2d segment's two end points, which only the constructor sets; the properties just read
 * them.
 */
using Microsoft.Xna.Framework;

namespace Shared.Utils
{
    /// <summary>
    /// A 2d segment between two end points.
    /// </summary>
    public struct Segment2D
    {
        private Vector2 p0;
        private Vector2 p1;

        public Vector2 P0
        {
            get { return this.p0; }
        }

        public Vector2 P1
        {
            get { return this.p1; }
        }

        /// <summary>
        /// Equal end points give zero length, for which MinDistance returns t = 0 and the distance
        /// to P0.
        /// </summary>
        public Segment2D(Vector2 p0, Vector2 p1)
        {
            this.p0 = p0;
            this.p1 = p1;
        }
    }
}
