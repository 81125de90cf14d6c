using System;
using Microsoft.Xna.Framework;

namespace Shared.Graphics
{
    /// <summary>
    /// A camera orbiting a focus point: the eye sits Distance away from Focus, in the direction
    /// given by Yaw (around world up) and Pitch (negative looks down on the focus), looking at
    /// Focus. The matrices are recomputed after each property change; the aspect ratio is 16:9.
    /// </summary>
    public class OrbitModelCamera : BaseCamera
    {
        private const float FieldOfView = MathHelper.PiOver4;
        private const float AspectRatio = 16.0f / 9.0f;
        private const float NearPlane = 0.1f;
        private const float FarPlane = 5000.0f;

        private float distance;
        private float yaw;
        private float pitch;
        private Vector3 focus;

        public Vector3 Focus
        {
            get { return focus; }
            set { focus = value; UpdateMatrices(); }
        }

        public float Yaw
        {
            get { return yaw; }
            set { yaw = value; UpdateMatrices(); }
        }

        public float Pitch
        {
            get { return pitch; }
            set { pitch = value; UpdateMatrices(); }
        }

        public float Distance
        {
            get { return distance; }
            set { distance = value; UpdateMatrices(); }
        }

        public OrbitModelCamera(float distance, float yaw, float pitch, Vector3 focus)
        {
            this.distance = distance;
            this.yaw = yaw;
            this.pitch = pitch;
            this.focus = focus;
            UpdateMatrices();
        }

        private void UpdateMatrices()
        {
            // The viewing direction is forward (-Z) turned by pitch around X, then by yaw around Y.
            float cosPitch = (float)Math.Cos(pitch);
            Vector3 viewDir = new Vector3(-cosPitch * (float)Math.Sin(yaw), (float)Math.Sin(pitch),
                                          -cosPitch * (float)Math.Cos(yaw));
            pos = focus - distance * viewDir;
            viewMatrix = Matrix.CreateLookAt(pos, focus, Vector3.Up);
            projMatrix = Matrix.CreatePerspectiveFieldOfView(FieldOfView, AspectRatio, NearPlane, FarPlane);
        }
    }
}
