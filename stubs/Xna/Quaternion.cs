// Stands in for XNA 4.0's Microsoft.Xna.Framework.Quaternion (X, Y, Z the vector part, W the scalar part).
using System;
using System.Globalization;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Holds only fields, Identity and ToString; XNA's operators and Create methods are absent.
    /// </summary>
    [Serializable]
    public struct Quaternion
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Quaternion(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        public static Quaternion Identity
        {
            get { return new Quaternion(0f, 0f, 0f, 1f); }
        }

        public override string ToString()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            return "{X:" + X.ToString(culture) + " Y:" + Y.ToString(culture) + " Z:" + Z.ToString(culture) +
                   " W:" + W.ToString(culture) + "}";
        }
    }
}
