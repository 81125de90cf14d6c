using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Shared.Graphics
{
    /// <summary>
    /// A Catmull-Rom curve through the added points. Each segment runs between the two middle
    /// points of four consecutive ones, so the first and last points only shape the ends; call
    /// ExtendInitialAndFinalPoints to make the curve reach them. Only Vector3 points are supported.
    /// </summary>
    public class Spline<T>
    {
        private static readonly Func<T, T, T, T, float, T> catmullRom =
            (Func<T, T, T, T, float, T>)(object)new Func<Vector3, Vector3, Vector3, Vector3, float, Vector3>(CatmullRom);
        private static readonly Func<T, T, T> mirror =
            (Func<T, T, T>)(object)new Func<Vector3, Vector3, Vector3>(Mirror);

        private List<T> points = new List<T>();

        public void Clear()
        {
            points.Clear();
        }

        public void AddPoint(T point)
        {
            points.Add(point);
        }

        /// <summary>
        /// Adds a phantom point before the first and after the last, each the mirror of its
        /// neighbour, so the curve starts and ends on the real end points.
        /// </summary>
        public void ExtendInitialAndFinalPoints()
        {
            int count = points.Count;
            T first = mirror(points[0], points[1]);
            T last = mirror(points[count - 1], points[count - 2]);
            points.Insert(0, first);
            points.Add(last);
        }

        /// <summary>
        /// True when there are enough points (four) for at least one segment.
        /// </summary>
        public bool Valid()
        {
            return points.Count >= 4;
        }

        /// <summary>
        /// Fills the whole array with samples evenly spaced in the curve parameter, from the start
        /// of the first segment to the end of the last.
        /// </summary>
        public void GenerateSplinePoints(T[] output)
        {
            for (int i = 0; i < output.Length; ++i)
            {
                output[i] = Sample(i, output.Length);
            }
        }

        /// <summary>
        /// Replaces the list's contents with n samples, as the array form does.
        /// </summary>
        public void GenerateSplinePoints(int n, List<T> output)
        {
            output.Clear();
            for (int i = 0; i < n; ++i)
            {
                output.Add(Sample(i, n));
            }
        }

        private T Sample(int index, int numSamples)
        {
            int numSegments = points.Count - 3;
            float t = numSamples > 1 ? numSegments * (float)index / (numSamples - 1) : 0.0f;
            int segment = Math.Min((int)t, numSegments - 1);
            return catmullRom(points[segment], points[segment + 1], points[segment + 2], points[segment + 3], t - segment);
        }

        private static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            float t2 = t * t;
            float t3 = t2 * t;
            return 0.5f * (2.0f * p1 + (p2 - p0) * t + (2.0f * p0 - 5.0f * p1 + 4.0f * p2 - p3) * t2
                           + (3.0f * p1 - p0 - 3.0f * p2 + p3) * t3);
        }

        private static Vector3 Mirror(Vector3 point, Vector3 neighbour)
        {
            return 2.0f * point - neighbour;
        }
    }
}
