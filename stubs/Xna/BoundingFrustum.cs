// Stands in for XNA 4.0's Microsoft.Xna.Framework.BoundingFrustum: the volume a view * projection matrix
// maps into clip space (-1..1 in x and y, 0..1 in depth).
using System;

namespace Microsoft.Xna.Framework
{
    public class BoundingFrustum
    {
        public const int CornerCount = 8;

        private Matrix matrix;
        private readonly Vector3[] corners = new Vector3[CornerCount];

        public BoundingFrustum(Matrix value)
        {
            Matrix = value;
        }

        public Matrix Matrix
        {
            get { return matrix; }
            set
            {
                matrix = value;
                CreateCorners();
            }
        }

        /// <summary>The four near corners (top-left, top-right, bottom-right, bottom-left), then the four far
        /// corners in the same order.</summary>
        public Vector3[] GetCorners()
        {
            return (Vector3[])corners.Clone();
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
            this.corners.CopyTo(corners, 0);
        }

        private void CreateCorners()
        {
            Matrix inverse = Matrix.Invert(matrix);
            corners[0] = Unproject(-1f, 1f, 0f, inverse);
            corners[1] = Unproject(1f, 1f, 0f, inverse);
            corners[2] = Unproject(1f, -1f, 0f, inverse);
            corners[3] = Unproject(-1f, -1f, 0f, inverse);
            corners[4] = Unproject(-1f, 1f, 1f, inverse);
            corners[5] = Unproject(1f, 1f, 1f, inverse);
            corners[6] = Unproject(1f, -1f, 1f, inverse);
            corners[7] = Unproject(-1f, -1f, 1f, inverse);
        }

        private static Vector3 Unproject(float x, float y, float z, Matrix inverse)
        {
            Vector4 v = Vector4.Transform(new Vector4(x, y, z, 1f), inverse);
            return new Vector3(v.X / v.W, v.Y / v.W, v.Z / v.W);
        }
    }
}
