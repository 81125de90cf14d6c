// Stands in for XNA 4.0's Microsoft.Xna.Framework.BoundingBox (axis-aligned, Min and Max corners).
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework
{
    [Serializable]
    public struct BoundingBox
    {
        public const int CornerCount = 8;

        public Vector3 Min;
        public Vector3 Max;

        public BoundingBox(Vector3 min, Vector3 max)
        {
            Min = min;
            Max = max;
        }

        /// <summary>The smallest box around the points.</summary>
        public static BoundingBox CreateFromPoints(IEnumerable<Vector3> points)
        {
            Vector3 min = new Vector3(float.MaxValue);
            Vector3 max = new Vector3(float.MinValue);
            bool any = false;
            // A null points argument fails here in the foreach with NullReferenceException; XNA
            // checks first and throws ArgumentNullException.
            foreach (Vector3 point in points)
            {
                min = Vector3.Min(min, point);
                max = Vector3.Max(max, point);
                any = true;
            }
            if (!any)
            {
                throw new ArgumentException("No points to make a bounding box from.", "points");
            }
            return new BoundingBox(min, max);
        }

        /// <summary>The eight corners: the Max.Z face (top-left, top-right, bottom-right, bottom-left as seen
        /// from +Z), then the Min.Z face in the same order.</summary>
        public Vector3[] GetCorners()
        {
            Vector3[] corners = new Vector3[CornerCount];
            GetCorners(corners);
            return corners;
        }

        public void GetCorners(Vector3[] corners)
        {
            if (corners == null)
            {
                throw new ArgumentNullException("corners");
            }
            if (corners.Length < CornerCount)
            {
                throw new ArgumentOutOfRangeException("corners", "The array needs room for 8 corners.");
            }
            corners[0] = new Vector3(Min.X, Max.Y, Max.Z);
            corners[1] = new Vector3(Max.X, Max.Y, Max.Z);
            corners[2] = new Vector3(Max.X, Min.Y, Max.Z);
            corners[3] = new Vector3(Min.X, Min.Y, Max.Z);
            corners[4] = new Vector3(Min.X, Max.Y, Min.Z);
            corners[5] = new Vector3(Max.X, Max.Y, Min.Z);
            corners[6] = new Vector3(Max.X, Min.Y, Min.Z);
            corners[7] = new Vector3(Min.X, Min.Y, Min.Z);
        }
    }
}
