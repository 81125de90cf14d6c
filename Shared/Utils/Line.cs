using Microsoft.Xna.Framework;

namespace Shared.Utils
{
    /// <summary>
    /// A line in 3d space through P0 along Dir, infinitely extended both ways.
    /// </summary>
    public struct Line
    {
        private Vector3 p0;
        private Vector3 dir;

        public Vector3 P0
        {
            get { return this.p0; }
        }

        public Vector3 Dir
        {
            get { return this.dir; }
        }

        public void Set(Vector3 p0, Vector3 dir)
        {
            this.p0 = p0;
            this.dir = dir;
        }

        /// <summary>
        /// t scales Dir as stored, so t = 1 is P0 + Dir.
        /// </summary>
        public Vector3 GetPoint(float t)
        {
            return this.p0 + t * this.dir;
        }
    }
}
