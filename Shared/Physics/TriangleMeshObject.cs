using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using JigLibX.Geometry;
using JigLibX.Math;
using JigLibX.Collision;
using JigLibX.Physics;


namespace Shared.Physics
{
   /// <summary>
   /// A static collision object built from a model's triangles. The constructor registers its skin
   /// with the current physics system, so that system must exist before construction.
   /// </summary>
   public class TriangleMeshObject : PhysicsObject
   {
       protected TriangleMesh triangleMesh;

       public TriangleMesh TriangleMesh
       {
           get
           {
               return triangleMesh;
           }
       }

       public TriangleMeshObject(Model model)
        {
            this.body = new Body();
            // A null owner makes the skin static. It collides with other objects but never moves.
            this.collision = new CollisionSkin( null);

            this.triangleMesh = new TriangleMesh();


            List<Vector3> vertexArray;
            List<TriangleVertexIndices> indexArray;
            ExtractData(out vertexArray,out indexArray, model);
            // Vertices must already be in model space with bone transforms applied, since
            // ExtractData does that. The arguments 4 and 1f are passed straight to CreateMesh.
            triangleMesh.CreateMesh(vertexArray,indexArray,4,1f);
            
            // Every triangle of the model gets the same material values.
            collision.AddPrimitive(triangleMesh, new MaterialProperties(0.8f, 0.7f, 0.6f));
            PhysicsSystem.CurrentPhysicsSystem.CollisionSystem.AddCollisionSkin(this.collision);
        }


        /// <summary>
        /// Flattens every mesh part into one vertex list and one triangle list. Each part's indices
        /// are shifted by the number of vertices already added. For example, if the first part has
        /// 120 vertices, the second part's index 0 becomes 120.
        /// </summary>
        public void ExtractData(out List<Vector3> vertices, out List<TriangleVertexIndices> indices, Model model)
        {
            vertices = new List<Vector3>();
            indices = new List<TriangleVertexIndices>();

            // Look up the absolute bone transforms for this model.
            Matrix[] boneTransforms = new Matrix[model.Bones.Count];
            // Bone transforms are applied so that parts placed by parent bones end up where the
            // model draws them.
            model.CopyAbsoluteBoneTransformsTo(boneTransforms);


            foreach (ModelMesh mesh in model.Meshes)
            {
                // Compute an absolute transform for this mesh.
                Matrix absoluteTransform = boneTransforms[mesh.ParentBone.Index];

                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    // The stride is how big, in bytes, one vertex is in the vertex buffer.
                    int stride = meshPart.VertexBuffer.VertexDeclaration.VertexStride;

                    // Remember where we should start filling in vertices.
                    int startVertex = vertices.Count;

                    // Create a temporary array to hold vertex positions
                    // while we transform them.
                    Vector3[] vertexPositions = new Vector3[meshPart.NumVertices];

                    // Get vertex positions.
                    meshPart.VertexBuffer.GetData<Vector3>(
                            meshPart.VertexOffset * stride, vertexPositions,
                            0, meshPart.NumVertices, stride);

                    // Transform each position.
                    for (int i = 0; i != vertexPositions.Length; ++i)
                        Vector3.Transform(ref vertexPositions[i], ref absoluteTransform,
                                          out vertexPositions[i]);

                    // Add these vertices to our list.
                    vertices.AddRange(vertexPositions);

                    // Now compute the indices.
                    if (meshPart.IndexBuffer.IndexElementSize != IndexElementSize.SixteenBits)
                        throw new Exception(
                            string.Format("Model uses 32-bit indices, which are not supported.")
                        );

                    // Create a temporary array to hold indices while we update them.
                    short[] indexElements = new short[meshPart.PrimitiveCount * 3];

                    // Get index values.
                    meshPart.IndexBuffer.GetData<short>(
                            meshPart.StartIndex * 2, indexElements,
                            0, meshPart.PrimitiveCount * 3);

                    // Offset into the vertex array and add the indices to our list.
                    var meshIndices = new TriangleVertexIndices[meshPart.PrimitiveCount];
                    // Each triangle's indices are reversed, 2, 1, 0, which flips its winding
                    // order. Without this the triangle normals would point the other way for
                    // collision.
                    for (int i = 0; i != meshIndices.Length; ++i)
                    {
                        meshIndices[i].I0 = indexElements[i * 3 + 2] + startVertex;
                        meshIndices[i].I1 = indexElements[i * 3 + 1] + startVertex;
                        meshIndices[i].I2 = indexElements[i * 3 + 0] + startVertex;
                    }

                    indices.AddRange(meshIndices);
                }
            }
        }




        /// <summary>
        /// Removes the skin from the current physics system. Call this on the same system the
        /// constructor registered with.
        /// </summary>
        public void Unregister()
       {
           PhysicsSystem.CurrentPhysicsSystem.CollisionSystem.RemoveCollisionSkin(this.collision);
       }
    }
}
