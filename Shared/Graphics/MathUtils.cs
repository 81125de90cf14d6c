/*
 * Converts angles between degrees and radians as floats, scaling by pi/180 or its inverse.
 */
using System;

namespace Shared.Graphics
{
    /// <summary>
    /// Angle conversions.
    /// </summary>
    public static class MathUtils
    {
        public static float Deg2Rad(float degrees)
        {
            // For example, 90 gives about 1.5708.
            return degrees * (float)Math.PI / 180.0f;
        }

        public static float Rad2Deg(float radians)
        {
            return radians * 180.0f / (float)Math.PI;
        }
    }
}
