/*
 * Builds the per-frame list of meshes to draw, each paired with its world transform, culling track
 * meshes and whole vehicles against the camera frustum. GenerateRenderStructForFrame clears the
 * shared visibleMeshes list and rebuilds the frustum from the camera. It then sets a flag for each
 * track mesh and each player, and appends the visible ones; vehicle meshes are added through
 * AddVehicleMeshesToVisibleMeshes. The flag arrays are sized in the constructors, so the track
 * mesh count and player count must not grow afterwards, or the loops index past them.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using Shared.Graphics;
using Graphics;

namespace MiniRaceGame
{
    public class SceneVisibility
    {
        const int MAX_BONES_IN_VEHICLE = 256;

        // Visible models.
        private bool[] trackMeshesVisible;
        private bool[] vehiclesVisible;
        public bool[] TrackMeshesVisible
        {
            get { return trackMeshesVisible; }
        }
        public bool[] VehiclesVisible
        {
            get { return vehiclesVisible; }
        }

        /// <summary>
        /// Reused every frame; Initialize replaces its planes from the camera at the start of each
        /// GenerateRenderStructForFrame call.
        /// </summary>
        Shared.Graphics.BoundingFrustum cameraFrustum = new Shared.Graphics.BoundingFrustum();


        // Final list of visible meshes
        List<PairMeshTransform> visibleMeshes = new List<PairMeshTransform>();
        public List<PairMeshTransform> VisibleMeshes
        {
            get { return visibleMeshes; }
        }





        /// <summary>
        /// Only sizes the flag arrays. Every flag stays false and the list stays empty until
        /// GenerateRenderStructForFrame runs.
        /// </summary>
        public SceneVisibility(TrackLogic.Track track, PlayerLogic.PlayerManager playerManager)
        {
            Model model = track.TrackModel;
            int numTrackMeshes = model.Meshes.Count;

            int numPlayers = playerManager.NumberOfPlayers;

            trackMeshesVisible = new bool[numTrackMeshes];
            vehiclesVisible = new bool[numPlayers];
        }



        public SceneVisibility(BaseCamera camera, TrackLogic.Track track, PlayerLogic.PlayerManager playerManager)
        {
            Model model = track.TrackModel;
            int numTrackMeshes = model.Meshes.Count;

            int numPlayers = playerManager.NumberOfPlayers;

            trackMeshesVisible = new bool[numTrackMeshes];
            vehiclesVisible = new bool[numPlayers];

            // False makes the first list come from a real frustum test rather than showing
            // everything.
            GenerateRenderStructForFrame(camera, track, playerManager,false);
        }


        public void GenerateRenderStructForFrame(BaseCamera camera, TrackLogic.Track track,
            PlayerLogic.PlayerManager playerManager, bool forceVisible)
        {

            // Without this, meshes from earlier frames would accumulate and be drawn again.
            visibleMeshes.Clear();

            Model trackModel = track.TrackModel;
            int numTrackMeshes = trackModel.Meshes.Count;

            int numPlayers = playerManager.NumberOfPlayers;

            cameraFrustum.Initialize(camera);


            // Test each track mesh for visibility.
            Matrix[] modelsBoneTransforms = track.TrackBoneTransforms;
            for (int meshIndex = 0; meshIndex < numTrackMeshes; ++meshIndex)
            {
                // With forceVisible the frustum test is skipped and every mesh is kept. The mesh's
                // bounding sphere is tested as stored, with no bone transform applied.
                trackMeshesVisible[meshIndex] = forceVisible || 
                    cameraFrustum.Intersects(trackModel.Meshes[meshIndex].BoundingSphere);
                

                if (trackMeshesVisible[meshIndex])
                {
                    PairMeshTransform pair;
                    pair.mesh = track.TrackModel.Meshes[meshIndex];
                    // The mesh's parent bone index selects its transform from the track's bone
                    // transform array.
                    pair.transform = modelsBoneTransforms[pair.mesh.ParentBone.Index];
                    visibleMeshes.Add(pair);
                }
            }

            // Set visibility of vehicles.
            for (int i = 0; i < numPlayers; ++i)
            {
                PlayerLogic.Player player = playerManager.GetPlayer(i);
                BoundingSphere sphere = player.BoundingSphere;
                // BoundingSphere is a struct, so this moves only the local copy into world space;
                // for example, center (0,1,0) with position (10,0,5) gives (10,1,5). Orientation
                // is not applied.
                sphere.Center += player.Position;
                
                vehiclesVisible[i] = forceVisible ||
                    cameraFrustum.Intersects(sphere);


                if (vehiclesVisible[i])
                {
                    AddVehicleMeshesToVisibleMeshes(player);
                }
            }
        }


        void AddVehicleMeshesToVisibleMeshes(PlayerLogic.Player player)
        {
            Model model = player.Model;

            // With row vectors this rotates by the orientation first, then translates to the
            // player's position.
            Matrix cTransWorldMtx = player.Orientation * Matrix.CreateTranslation(player.Position);
            Matrix[] boneTransformMtxs = player.BoneTransforms;

            // Exactly four wheels are assumed. WheelMeshes and WheelsTrans must each hold at least
            // four entries, or an index exception is thrown. A model without a wheel mesh skips
            // it, as Player.Render does.
            for (int i = 0; i < 4; ++i)
            {
                if (player.WheelMeshes[i] == null)
                    continue;
                PairMeshTransform pair = new PairMeshTransform();
                pair.mesh = player.WheelMeshes[i];
                // Wheel transforms are used exactly as the player holds them and are not combined
                // with cTransWorldMtx.
                pair.transform = player.WheelsTrans[i];
                visibleMeshes.Add(pair);
            }


            foreach (ModelMesh mesh in player.NonWheelMeshes)
            {
                // The bone's model-space transform comes first, then the vehicle's world
                // placement.
                Matrix worldTransform = boneTransformMtxs[mesh.ParentBone.Index] * cTransWorldMtx;
                
                PairMeshTransform pair;
                pair.mesh = mesh;
                pair.transform = worldTransform;
                visibleMeshes.Add(pair);
            }
        }

    }
}
