// Stands in for XNA 4.0's Microsoft.Xna.Framework.Plane: the points p with Dot(Normal, p) + D = 0; the
// normal's side is the front.
using System;

namespace Microsoft.Xna.Framework
{
    [Serializable]
    public struct Plane
    {
        public Vector3 Normal;
        public float D;

        public Plane(Vector3 normal, float d)
        {
            Normal = normal;
            D = d;
        }
    }
}
