using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;

namespace Shared.Utils
{
    /// <summary>
    /// A line in 2d space.
    /// P0 is the position of our ray.
    /// Dir is the direction of our ray.  Our lines are infinitely extended
    /// in this direction
    /// </summary>
    public struct Line2D
    {
        /// <summary>
        /// Threshold on squared length, not length.
        /// </summary>
        private const float EPSILON = 1e-6f;
        private Vector2 p0;
        private Vector2 dir;

        public Vector2 P0
        {
            get { return this.p0; }
            set { this.p0 = value; }
        }

        public Vector2 Dir
        {
            get { return this.dir; }
            set { this.dir = value; }
        }

        public Line2D(Vector2 pos, Vector2 dir)
        {
            this.p0 = pos;
            this.dir = dir;
        }

        /// <summary>
        /// Directions shorter than about 1e-3 are kept as they are, so Dir is not always a unit
        /// vector afterward.
        /// </summary>
        public void Normalize()
        {
            // don't normalize the direction if the length is 0
            if (this.dir.LengthSquared () > EPSILON)
            {
                this.dir.Normalize ();
            }
        }

        /// <summary>
        /// t scales Dir as stored; it is a true distance only after Normalize.
        /// </summary>
        public Vector2 GetPoint(float t)
        {
            return this.p0 + t * this.dir;
        }

        /// <summary>
        /// This function finds the distance along the line so that the point 
        /// whose distance we found is directly on this line.
        /// [V1] + [P0] = [P1]  =>
        /// [P0] = -[V1] + [P1]
        /// therefore, to determine if a point is on this line,
        /// determine if [P0] equals -[V1] + [P1].  
        /// Basically a reverse engineering of GetPoint above.
        /// 
        /// Alternatively, 
        /// Let's n = multiplier of vector dir
        /// [dir](n) + [P0] = [P1] =>
        /// [dir](n) = [P1] - [P0] =>
        /// for (x, y): [deltaX] n = [P1].x - [P0].x  ... 1
        ///             [deltaY] n = [P1].y - [P0].y  ... 2
        ///             Obviously deal with this when dealing with z coordinates.
        ///             
        /// this function uses solution 1
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public float GetDistanceInLine(Vector2 pos)
        {
            // Uses X when Dir has an X component, otherwise Y; the position's offset from the line
            // is not checked, and a zero Dir divides by zero.
            if (Math.Abs(this.dir.X) > EPSILON)
                return (pos.X - this.p0.X) / this.dir.X;
            return (pos.Y - this.p0.Y) / this.dir.Y;
        }
    }
}
