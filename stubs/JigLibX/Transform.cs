// Stands in for the JigLibX physics library: the Transform that CollisionSkin.ApplyLocalTransform takes.
using Microsoft.Xna.Framework;

namespace JigLibX.Math
{
    /// <summary>
    /// A rigid placement: a rotation, then a translation.
    /// </summary>
    public struct Transform
    {
        public Vector3 Position;
        public Matrix Orientation;

        public Transform(Vector3 position, Matrix orientation)
        {
            Position = position;
            Orientation = orientation;
        }
    }
}
