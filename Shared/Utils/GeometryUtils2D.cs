using System;
using Microsoft.Xna.Framework;

namespace Shared.Utils
{
    public static class GeometryUtils2D
    {
        /// <summary>
        /// Even-odd test: a ray from the point crosses the polygon's edges an odd number of times
        /// when the point is inside. The vertices are taken in order, the last joining the first.
        /// </summary>
        public static bool PointInPolygon(Vector2 pt, Vector2[] polygon)
        {
            bool inside = false;
            for (int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++)
            {
                Vector2 a = polygon[i];
                Vector2 b = polygon[j];
                if ((a.Y > pt.Y) != (b.Y > pt.Y) &&
                    pt.X < a.X + (pt.Y - a.Y) * (b.X - a.X) / (b.Y - a.Y))
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        /// <summary>
        /// The distance from the point to the nearest point of the segment; t is where that point
        /// lies, from 0 at P0 to 1 at P1.
        /// </summary>
        public static float MinDistance(Segment2D seg, Vector2 pt, out float t)
        {
            Vector2 d = seg.P1 - seg.P0;
            float lengthSq = d.LengthSquared();
            t = 0.0f;
            if (lengthSq > 0.0f)
            {
                t = MathHelper.Clamp(Vector2.Dot(pt - seg.P0, d) / lengthSq, 0.0f, 1.0f);
            }
            return Vector2.Distance(pt, seg.P0 + t * d);
        }

        /// <summary>
        /// Where two infinite lines cross; false, with a null point, when they are parallel.
        /// </summary>
        public static bool DoIntersect(Line2D a, Line2D b, out Vector2? point)
        {
            point = null;
            float cross = a.Dir.X * b.Dir.Y - a.Dir.Y * b.Dir.X;
            if (Math.Abs(cross) < 1e-6f)
            {
                return false;
            }

            Vector2 delta = b.P0 - a.P0;
            float s = (delta.X * b.Dir.Y - delta.Y * b.Dir.X) / cross;
            point = a.GetPoint(s);
            return true;
        }
    }
}
