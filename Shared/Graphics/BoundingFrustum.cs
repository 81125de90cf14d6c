using Microsoft.Xna.Framework;

namespace Shared.Graphics
{
    /// <summary>
    /// A reusable frustum for visibility tests: Initialize takes the six planes from a camera's
    /// view-projection matrix (perspective or orthographic) without allocating.
    /// </summary>
    public class BoundingFrustum
    {
        private const int NumPlanes = 6;

        // Plane normals point into the frustum: a point p is inside when dot(normal, p) + d >= 0.
        private Vector3[] normals = new Vector3[NumPlanes];
        private float[] distances = new float[NumPlanes];

        public BoundingFrustum()
        {
        }

        public void Initialize(BaseCamera camera)
        {
            Matrix m = camera.ViewProjMatrix;

            // Clip space keeps -w <= x <= w, -w <= y <= w and 0 <= z <= w; each inequality is one
            // plane built from the matrix columns.
            SetPlane(0, m.M14 + m.M11, m.M24 + m.M21, m.M34 + m.M31, m.M44 + m.M41);
            SetPlane(1, m.M14 - m.M11, m.M24 - m.M21, m.M34 - m.M31, m.M44 - m.M41);
            SetPlane(2, m.M14 + m.M12, m.M24 + m.M22, m.M34 + m.M32, m.M44 + m.M42);
            SetPlane(3, m.M14 - m.M12, m.M24 - m.M22, m.M34 - m.M32, m.M44 - m.M42);
            SetPlane(4, m.M13, m.M23, m.M33, m.M43);
            SetPlane(5, m.M14 - m.M13, m.M24 - m.M23, m.M34 - m.M33, m.M44 - m.M43);
        }

        /// <summary>
        /// True when the sphere lies inside the frustum or crosses its boundary.
        /// </summary>
        public bool Intersects(BoundingSphere sphere)
        {
            for (int i = 0; i < NumPlanes; ++i)
            {
                if (Vector3.Dot(normals[i], sphere.Center) + distances[i] < -sphere.Radius)
                {
                    return false;
                }
            }
            return true;
        }

        private void SetPlane(int index, float a, float b, float c, float d)
        {
            float length = new Vector3(a, b, c).Length();
            normals[index] = new Vector3(a / length, b / length, c / length);
            distances[index] = d / length;
        }
    }
}
