// Stands in for XNA 4.0's Microsoft.Xna.Framework.Ray.
using System;

namespace Microsoft.Xna.Framework
{
    [Serializable]
    public struct Ray : IEquatable<Ray>
    {
        public Vector3 Position;
        public Vector3 Direction;

        public Ray(Vector3 position, Vector3 direction)
        {
            Position = position;
            Direction = direction;
        }

        public static bool operator ==(Ray a, Ray b)
        {
            return a.Position == b.Position && a.Direction == b.Direction;
        }

        public static bool operator !=(Ray a, Ray b)
        {
            return !(a == b);
        }

        public bool Equals(Ray other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is Ray && this == (Ray)obj;
        }

        public override int GetHashCode()
        {
            return Position.GetHashCode() ^ (Direction.GetHashCode() * 397);
        }

        public override string ToString()
        {
            return "{Position:" + Position.ToString() + " Direction:" + Direction.ToString() + "}";
        }
    }
}
