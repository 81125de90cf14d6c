using Microsoft.Xna.Framework;

using Microsoft.Xna.Framework.Graphics;

namespace Graphics
{
    //2-tuple to have both together:
    public struct PairMeshTransform
    {
        /// <summary>
        /// Mesh drawn with the transform stored next to it, so both travel together through the
        /// visible-mesh lists.
        /// </summary>
        public ModelMesh mesh;
        public Matrix transform;
    }    
}
