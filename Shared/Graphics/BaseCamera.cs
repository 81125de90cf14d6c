using Microsoft.Xna.Framework;

namespace Shared.Graphics
{
    /// <summary>
    /// What the renderers need from any camera: its view and projection matrices. Derived cameras
    /// write pos, viewMatrix and projMatrix and keep them current whenever they change.
    /// </summary>
    public class BaseCamera
    {
        protected Vector3 pos;
        protected Matrix viewMatrix = Matrix.Identity;
        protected Matrix projMatrix = Matrix.Identity;

        public Matrix ViewMatrix
        {
            get { return viewMatrix; }
        }

        public Matrix ProjMatrix
        {
            get { return projMatrix; }
        }

        public Matrix ViewProjMatrix
        {
            get { return viewMatrix * projMatrix; }
        }
    }
}
