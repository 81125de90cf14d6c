/*
 * Provides two 3D line helpers: the perpendicular distance from a point to an infinite line, with
 * shortcuts for lines along the coordinate axes, and the intersection of a Line with a plane,
 * returned through nullable out parameters.
 */
using System;
using Microsoft.Xna.Framework;

namespace Shared.Utils
{
    public class LineMathUtils
    {
        public static float DistToLine(Vector3 point, Vector3 linePos, Vector3 lineDir)
        {
            // An exact match with a unit axis skips the cross product, because the distance is
            // just the offset length in the other two coordinates; a scaled axis such as (0,2,0)
            // does not match and takes the general path.
            if (lineDir == Vector3.UnitY || lineDir == -Vector3.UnitY)
            {
                float deltaX = point.X - linePos.X;
                float deltaZ = point.Z - linePos.Z;
                return (float)Math.Sqrt(deltaX * deltaX + deltaZ * deltaZ);
            }
            if (lineDir == Vector3.UnitX || lineDir == -Vector3.UnitX)
            {
                float deltaY = point.Y - linePos.Y;
                float deltaZ = point.Z - linePos.Z;
                return (float)Math.Sqrt(deltaY * deltaY + deltaZ * deltaZ);
            }
            if (lineDir == Vector3.UnitZ || lineDir == -Vector3.UnitZ)
            {
                float deltaX = point.X - linePos.X;
                float deltaY = point.Y - linePos.Y;
                return (float)Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
            }

            Vector3 pointOffset = point - linePos;
            Vector3 unitDir = lineDir;

            unitDir.Normalize();
            // The length of unitDir × offset equals the offset length times the sine of the angle
            // between them, which is the perpendicular distance; for example, offset (3,4,0) from
            // a line along (1,1,0) gives 1/√2, about 0.707.
            return Vector3.Cross(unitDir, pointOffset).Length();
        }

        public static bool Intersect(Line line, Plane plane,
                                     out float? t, out Vector3? pos)
        {
            t = null;
            pos = null;
            // we need to intersect our line segment with our plane

            float v = Vector3.Dot(line.Dir, plane.Normal) / line.Dir.Length();

            // When the direction is nearly parallel to the plane (|v| ≤ 0.0001) there is no hit,
            // and t and pos stay null.
            bool intersect = Math.Abs(v) > 0.0001f;
            if (intersect)
            {
                // This solves dot(N, P0 + t·Dir) + D = 0 for t; t is measured in units of Dir's
                // length and can be negative, placing the hit behind P0.
                t = -(plane.D + Vector3.Dot(plane.Normal, line.P0)) /
                    Vector3.Dot(plane.Normal, line.Dir);
                pos = line.GetPoint(t.Value);
            }

            return intersect;
        }

    }
}
