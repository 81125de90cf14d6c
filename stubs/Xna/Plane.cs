// Stands in for XNA 4.0's Microsoft.Xna.Framework.Plane: the points p with Dot(Normal, p) + D = 0; the
// normal's side is the front.
using System;
using System.Globalization;

namespace Microsoft.Xna.Framework
{
    [Serializable]
    public struct Plane : IEquatable<Plane>
    {
        public Vector3 Normal;
        public float D;

        public Plane(Vector3 normal, float d)
        {
            Normal = normal;
            D = d;
        }

        public Plane(float a, float b, float c, float d)
        {
            Normal = new Vector3(a, b, c);
            D = d;
        }

        /// <summary>Scales Normal to unit length and D with it.</summary>
        public void Normalize()
        {
            float inv = 1f / Normal.Length();
            Normal *= inv;
            D *= inv;
        }

        public static bool operator ==(Plane lhs, Plane rhs)
        {
            return lhs.Normal == rhs.Normal && lhs.D == rhs.D;
        }

        public static bool operator !=(Plane lhs, Plane rhs)
        {
            return !(lhs == rhs);
        }

        public bool Equals(Plane other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is Plane && this == (Plane)obj;
        }

        public override int GetHashCode()
        {
            return Normal.GetHashCode() ^ (D.GetHashCode() * 397);
        }

        public override string ToString()
        {
            return "{Normal:" + Normal.ToString() + " D:" + D.ToString(CultureInfo.CurrentCulture) + "}";
        }
    }
}
