using Microsoft.Xna.Framework;

namespace Shared.Graphics
{
    /// <summary>
    /// An orthographic view of Width x Height looking along Direction. The view volume covers
    /// Center +/- Distance * Direction. Every setter refreshes the matrices.
    /// </summary>
    public class OrthographicCamera : BaseCamera
    {
        private Vector3 center = Vector3.Zero;
        private Vector3 direction = Vector3.Forward;
        private Vector3 up = Vector3.Up;
        private float width = 1.0f;
        private float height = 1.0f;
        // Half the depth of the view volume; the default is deep enough to see a whole track from
        // above when only the centre and size are set.
        private float distance = 1000.0f;

        public Vector3 Up
        {
            set { up = value; UpdateMatrices(); }
        }

        public Vector3 Direction
        {
            set { direction = Vector3.Normalize(value); UpdateMatrices(); }
        }

        public Vector3 Center
        {
            set { center = value; UpdateMatrices(); }
        }

        public float Width
        {
            set { width = value; UpdateMatrices(); }
        }

        public float Height
        {
            set { height = value; UpdateMatrices(); }
        }

        public float Distance
        {
            set { distance = value; UpdateMatrices(); }
        }

        public OrthographicCamera()
        {
            UpdateMatrices();
        }

        public void SetCamera(Vector3 center, float width, float height)
        {
            this.center = center;
            this.width = width;
            this.height = height;
            UpdateMatrices();
        }

        private void UpdateMatrices()
        {
            // The eye sits on the near face of the volume, so depth runs from 0 to 2 * Distance.
            pos = center - distance * direction;
            viewMatrix = Matrix.CreateLookAt(pos, center, up);
            projMatrix = Matrix.CreateOrthographic(width, height, 0.0f, 2.0f * distance);
        }
    }
}
