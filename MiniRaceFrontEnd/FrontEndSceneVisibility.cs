/*
 * Picks the car models close enough to the scene camera's focus point and expands each into its
 * meshes, each paired with a world transform. The constructor builds the list at once, and
 * UpdateVisibleMeshList rebuilds it from the scene's current focus and car positions whenever
 * called, so VisibleMeshes reflects the state at the last call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using Shared.GUI2D;

namespace MiniRaceFrontEnd
{
    public class FrontEndSceneVisibility
    {
        public const float MaxDistanceToRenderCar = 20.0f;
        /// <summary>
        /// Squared so the loop can compare against LengthSquared and skip a square root: 20 * 20 =
        /// 400.
        /// </summary>
        public const float MaxDistanceToRenderCarSq = MaxDistanceToRenderCar * MaxDistanceToRenderCar;
        /// <summary>
        /// This is an upward limit only: heightDiff is signed, so this test never excludes cars
        /// below the focus point.
        /// </summary>
        public const float MaxHeightDiffToRenderCar = 4.0f;

        #region Properties
        public FrontEndScene Scene { get; private set; }
        public List<Graphics.PairMeshTransform> VisibleMeshes { get; private set; }
        #endregion

        #region Constructors
        public FrontEndSceneVisibility(FrontEndScene scene)
        {
            this.Scene = scene;
            this.UpdateVisibleMeshList();
        }

        #endregion

        #region Public methods
        /// <summary>
        /// Builds into a fresh list and assigns it only at the end, so VisibleMeshes is replaced
        /// only once the full pass is done. A car at distance 15 gives 225 &lt;= 400 and passes;
        /// one at 21 gives 441 and is skipped.
        /// </summary>
        public void UpdateVisibleMeshList()
        {
            // Update Meshes now in visible regions
            List<Graphics.PairMeshTransform> visibleMeshesList = new List<Graphics.PairMeshTransform>();

            Vector3 focusedPosition = this.Scene.Camera.Focus;

            foreach (FrontEndScene.FrontEndCarInfo carInfo in this.Scene.VehiclesInfo)
            {
                // Meshes for all cars

                // First step, see if the car is not too far from 
                float distanceSq = (carInfo.pos - focusedPosition).LengthSquared();
                if (distanceSq <= MaxDistanceToRenderCarSq)
                {
                    float heightDiff = carInfo.pos.Y - focusedPosition.Y;
                    if (heightDiff <= MaxHeightDiffToRenderCar)
                    {
                        // Now add the meshes for the car
                        Model model = carInfo.model;

                        // Copy the bone transforms
                        Matrix[] boneTransforms = new Matrix[model.Bones.Count];
                        // Gives each bone's transform relative to the model root, so one matrix
                        // per mesh is enough.
                        model.CopyAbsoluteBoneTransformsTo(boneTransforms);

                        // Apply the scene transformations on each mesh
                        for (int i = 0; i < boneTransforms.Length; i++)
                        {
                            Matrix carWorld = Matrix.CreateRotationY(FrontEndScene.VehiclesYRotation);
                            carWorld.Translation = carInfo.pos;
                            // Applies the bone transform first, then the car's Y rotation and the
                            // translation to its scene position.
                            boneTransforms[i] *= carWorld; // Rotation on the Y axis;
                        }

                        // Draw the mesh of each vehicle
                        foreach (ModelMesh mesh in model.Meshes)
                        {
                            Graphics.PairMeshTransform pairInfo;

                            pairInfo.mesh = mesh;
                            // Each mesh takes the absolute, world-adjusted transform of its parent
                            // bone.
                            pairInfo.transform = boneTransforms[mesh.ParentBone.Index];
                            visibleMeshesList.Add(pairInfo);
                        }
                    }
                }
            }

            // Finally
            this.VisibleMeshes = visibleMeshesList;

        }
        #endregion
    }
}
