/*
 * Track loads, holds and draws one race track: a render model, a collision mesh, a logic track, a
 * lighting set and a finish line. LoadContent first settles on a descriptor: the one passed in if
 * it is valid, else an XML file named by the race setup, else a built-in dummy. It then loads both
 * models through the ContentManager, loads the logic and lighting, builds the finish line and
 * groups the render meshes by texture. Render walks those texture groups and draws only the meshes
 * flagged visible. GetPosOnTrack casts a vertical segment against the collision mesh to find
 * respot heights. LoadContent must run before BakeAndCopyBoneTransforms, Render, Update or
 * UnloadContent.
 */
using System;
using System.Xml;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using JigLibX.Geometry;
using Segment = JigLibX.Geometry.Segment;

using Shared.Graphics;
using Shared.Physics;
using Shared.Utils;

using MiniRaceSetupInfo;

namespace TrackLogic
{
#region ReSpot
    /// <summary>
    /// Holds one RespotPlayerOutput per player, indexed by player number.
    /// </summary>
    public class RespotManagerOutput
    {
        public RespotPlayerOutput[] playerOutput;

        /// <summary>
        /// The elements are structs, so each slot starts with mustRespot false, a zero matrix and a
        /// null message.
        /// </summary>
        public RespotManagerOutput(int nPlayers)
        {
            playerOutput = new RespotPlayerOutput[nPlayers];
        }

        /// <summary>
        /// Only mustRespot is cleared; respotPos, showRespotMessage and respotMessage keep their
        /// last values until overwritten.
        /// </summary>
        public void Reset()
        {
            for (int i = 0; i < playerOutput.Length; ++i)
            {
                playerOutput[i].mustRespot = false;
            }
        }
    }

#endregion ReSpot

    public class Track
    {
        #region Resources

        protected RaceSetupInfo raceSetupInfo;
        protected TrackDesc trackDesc;
        protected TrackLighting trackLighting;
        protected Model trackModel;
        protected TriangleMeshObject collisionObject;
        protected Matrix[] trackBoneTransforms; 
        protected TrackLogic trackLogic;
        protected FinishLine finishLine;

        /// <summary>
        /// Proxies raceSetupInfo.TrackFilename: the getter yields null and the setter does nothing
        /// when there is no setup, which is also the case after UnloadContent.
        /// </summary>
        public string TrackDescFilename
        {
            get
            {
                if (raceSetupInfo != null)
                {
                    return raceSetupInfo.TrackFilename;
                }
                return null;
            }
            set
            {
                if (raceSetupInfo != null)
                {
                    raceSetupInfo.TrackFilename = value;
                }
            }
        }

        public Model TrackModel
        {
            get { return trackModel; }
        }

        public TrackLighting TrackLighting
        {
            get { return trackLighting; }
        }

        public TriangleMeshObject CollisionObject
        {
            get { return collisionObject; }
        }

        public Matrix[] TrackBoneTransforms
        {
            get { return trackBoneTransforms; }
        }

        public TrackLogic TrackLogic
        {
            get { return trackLogic; }
        }

        public FinishLine FinishLine
        {
            get { return finishLine; }
        }

        #endregion

        #region Debug

        /// <summary>
        /// Debug toggles read by DebugRender, plus RenderBoundingSpheres, which Render reads; all
        /// start false.
        /// </summary>
        public bool RenderPhysicsTrack { get; set; }
        public bool RenderLogicTrack { get; set; }
        public bool RenderNumMeshesInfo { get; set; }
        public bool RenderBoundingSpheres { get; set; }

        /// <summary>
        /// Reset to zero and counted by each Render call, then shown by DebugRender when
        /// RenderNumMeshesInfo is set.
        /// </summary>
        protected int numMeshesRendered;

        #endregion

        #region Constructors
        /// <summary>
        /// No descriptor is given here, so ObtainTrackDesc reads it from TrackDescFilename during
        /// LoadContent.
        /// </summary>
        public Track(RaceSetupInfo raceSetupInfo)
        {
            this.raceSetupInfo = raceSetupInfo;
            InitDebugRenderProperties();
        }

        /// <summary>
        /// The given descriptor is kept only if IsValid() accepts it in ObtainTrackDesc; otherwise
        /// the file named by the setup replaces it.
        /// </summary>
        public Track(RaceSetupInfo raceSetupInfo, TrackDesc desc)
        {
            this.raceSetupInfo = raceSetupInfo;
            this.trackDesc = desc;
            InitDebugRenderProperties();
        } 
        #endregion

        #region EssentialMethods
        /// <summary>
        /// Returns false and logs when any step throws; fields assigned before the failing step
        /// stay set, so a false result can leave a partly loaded track.
        /// </summary>
        public bool LoadContent(ContentManager content)
        {
            bool bSuccess = true;

            try
            {
                ObtainTrackDesc();

                // Each load is timed on its own: ticks times 1000 over ticks per second gives
                // milliseconds, e.g. 5,000 ticks at 1,000,000 per second logs 5.
                HighPerformanceTimer t = new HighPerformanceTimer();
                long start = t.Now;
                trackModel = content.Load<Model>(trackDesc.RenderModelFilename);
                // Sized to the bone count but left unfilled until BakeAndCopyBoneTransforms copies
                // the absolute transforms in.
                trackBoneTransforms = new Matrix[trackModel.Bones.Count]; 
                long end = t.Now;
                float millis = (1000 * (end - start)) / t.Frequency;
                Log.Print("trackModel load = " + millis);

                start = t.Now;
                Model collisionModel = content.Load<Model>(trackDesc.CollisionModelFilename);
                collisionObject = new TriangleMeshObject(collisionModel);
                end = t.Now;
                millis = (1000 * (end - start)) / t.Frequency;
                Log.Print("collision model = " + millis);

                // Stays null when the descriptor names no logic file or TrackLogic.Load yields
                // null; either way the check below swaps in an empty TrackLogic.
                trackLogic = null;
                if (trackDesc.LogicTrackFilename != null)
                {
                    trackLogic = TrackLogic.Load(trackDesc.LogicTrackFilename);
                }

                // The lighting path is derived from the logic file's folder, so a descriptor
                // without a logic file passes an empty path here.
                trackLighting = TrackLighting.Load(GetTrackLightingFilename(trackDesc));

                if (trackLogic == null)
                {
                    Log.WriteLine("Error loading track logic from "+trackDesc.LogicTrackFilename);
                    trackLogic = new TrackLogic();
                }

                // Anchors the finish line at the first logic node when nodes exist, otherwise at
                // start grid slot 0, which is the case for the dummy track.
                if (trackLogic.GetNumberOfNodes() > 0)
                {
                    finishLine = new FinishLine(
                        raceSetupInfo.Graphics,
                        content,
                        trackLogic.Nodes[0]);
                }
                else
                {
                    finishLine = new FinishLine(
                        raceSetupInfo.Graphics,
                        content,
                        trackLogic.StartGrid.GetInitialPosition(0),
                        10);
                }

                // Must come after trackModel is loaded, because it walks trackModel.Meshes.
                InitMeshDictionary();

                // Environment Objects
                if (trackDesc.EnvironmentObjects != null)
                {
                    foreach (EnvironmentObjectDesc envDesc in trackDesc.EnvironmentObjects)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                bSuccess = false;
                Log.WriteLine("Error found while loading content for file " + TrackDescFilename);
                Log.WriteLine(ex.ToString());
            }
            return bSuccess;
        }

        /// <summary>
        /// Precedence: a valid descriptor already held, then the XML file named by
        /// TrackDescFilename, then the dummy; an empty or null filename skips straight to the
        /// dummy.
        /// </summary>
        private void ObtainTrackDesc()
        {
            if (trackDesc != null && trackDesc.IsValid())
            {
                return;
            }
            string filename = TrackDescFilename;
            if (filename != null && filename.Length > 0)
            {
                trackDesc = Load(filename);
            }
            if (trackDesc == null)
            {
                Log.WriteLine("Invalid track filename given to create a Track. Creating a dummy track!");
                trackDesc = CreateDummyTrackDesc();
            }
        }

        public string GetTrackLightingFilename()
        {
            return GetTrackLightingFilename(trackDesc);
        }

        /// <summary>
        /// Returns an empty string when there is no logic file; otherwise it keeps everything up to
        /// and including the last '/'. For example, "Tracks/Oval/Logic.xml" has its last slash at
        /// index 11, giving "Tracks/Oval/TrackLighting.xml"; with no slash, LastIndexOf returns -1
        /// and the result is just "TrackLighting.xml".
        /// </summary>
        private string GetTrackLightingFilename(TrackDesc desc)
        {
            string logicTrackFilename = desc.LogicTrackFilename;
            if (logicTrackFilename == null)
            {
                return "";
            }
            logicTrackFilename = FilenameUtils.SwitchToForwardSlash(logicTrackFilename);
            int lasSlashIndex = logicTrackFilename.LastIndexOf('/');
            string trackPath = logicTrackFilename.Substring(0, lasSlashIndex + 1);
            string result = trackPath + "TrackLighting.xml";

            return result;
        }

        /// <summary>
        /// Must follow a successful LoadContent, since it calls into collisionObject and trackLogic
        /// directly. It also nulls meshesSortedPerTexture, so this instance cannot be loaded or
        /// rendered again.
        /// </summary>
        public void UnloadContent()
        {
            raceSetupInfo = null;
            trackModel = null;
            collisionObject.Unregister();
            collisionObject = null;
            trackLogic.Release();
            trackLogic = null;
            trackLighting = null;

            finishLine = null;

            meshesSortedPerTexture.Clear();
            meshesSortedPerTexture = null;
        }

        protected virtual void InitDebugRenderProperties()
        {
            RenderPhysicsTrack = false;
            RenderLogicTrack = false;
            RenderNumMeshesInfo = false;
            RenderBoundingSpheres = false;
        }

        /// <summary>
        /// This method sorts all meshes based on what texture they have assigned for use in an optimized Draw method
        /// </summary>
        protected virtual void InitMeshDictionary()
        {
            // Clearing first lets a repeated call rebuild the groups instead of appending
            // duplicates.
            meshesSortedPerTexture.Clear();

            // This is the texture reserved for meshes without texture
            meshesSortedPerTexture.Add(0, new List<MeshRenderInfo>());

            for (int i = 0; i < trackModel.Meshes.Count; ++i)
            {
                // The stored index i is the mesh's position in trackModel.Meshes, which Render
                // uses to look up meshesVisibility.
                MeshRenderInfo meshTxtrCouple = new MeshRenderInfo(trackModel.Meshes[i], i);

                // Now get that texture hashcode:
                int textureHashCode = 0;
                // Untextured meshes keep hash code 0 and land in the reserved bucket added above.
                if (meshTxtrCouple.texture != null)
                {
                    textureHashCode = meshTxtrCouple.texture.GetHashCode();
                }

                if (!meshesSortedPerTexture.ContainsKey(textureHashCode))
                {
                    meshesSortedPerTexture.Add(textureHashCode, new List<MeshRenderInfo>());
                }

                // Meshes sharing a texture end up in one list, so Render draws them one after
                // another.
                meshesSortedPerTexture[textureHashCode].Add(meshTxtrCouple);
            }
        }

        public void SetInitialShaderParameters(Vector2 shadowMapPixelSize, Texture2D randomNumbersTexture, TextureCube environmentTexture)
        {
            foreach (ModelMesh mesh in trackModel.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                }
            }
        }

        /// <summary>
        /// Call after LoadContent, and again whenever the model's bones change. It assumes every
        /// effect has a "World" parameter, set from the transform of the mesh's parent bone.
        /// </summary>
        public void BakeAndCopyBoneTransforms()
        {
            trackModel.CopyAbsoluteBoneTransformsTo(trackBoneTransforms);
            foreach (ModelMesh mesh in trackModel.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    effect.Parameters["World"].SetValue(trackBoneTransforms[mesh.ParentBone.Index]); 
                }
            }
        }

        /// <summary>
        /// Track itself keeps no per-frame state; timing is delegated to the logic track.
        /// </summary>
        public void Update(float deltaTime)
        {
            trackLogic.Update(deltaTime);
        }
        #endregion

        #region Render
        /// <summary>
        /// Key is the texture's hash code, or 0 for untextured meshes; InitMeshDictionary fills it.
        /// </summary>
        protected Dictionary<int, List<MeshRenderInfo>> meshesSortedPerTexture = new Dictionary<int, List<MeshRenderInfo>>();

        /// <summary>
        /// meshesVisibility is indexed by mesh position in the model, so it needs at least as many
        /// entries as trackModel.Meshes. Each entry in parameters is applied to every effect after
        /// ViewProj, so it can overwrite that value.
        /// </summary>
        public void Render(string techniqueName, BaseCamera camera, bool[] meshesVisibility, List<PairParameterName> parameters)
        {
            numMeshesRendered = 0;

            // A name such as "ShadowMap" forces that technique on every effect.
            // "DeferredRendering" picks each mesh's deferredRenderingTechnique, and
            // "NonDeferredBasicRendering" picks its nonDeferredRenderingTechnique.
            bool bOverrideWithPassedTechnique = ((techniqueName != "DeferredRendering") && (techniqueName != "NonDeferredBasicRendering"));
            bool bIsDeferredRender = (techniqueName == "DeferredRendering");

            // Computed once per call and shared by every visible mesh; XNA's row-vector convention
            // puts view before projection.
            Matrix viewProj = camera.ViewMatrix * camera.ProjMatrix;
            foreach (KeyValuePair<int, List<MeshRenderInfo>> kVp in meshesSortedPerTexture)
            {
                foreach (MeshRenderInfo mInfo in kVp.Value)
                {
                    if (meshesVisibility[mInfo.indexInModel])
                    {
                        ModelMesh mesh = mInfo.mesh;
                        ++numMeshesRendered;
                        foreach (Effect effect in mesh.Effects)
                        {
                            // Set instance-individual parameters:
                            effect.Parameters["ViewProj"].SetValue(viewProj);

                            // Set any other Parameters:
                            foreach (PairParameterName pair in parameters)
                            {
                                pair.SetParameterToShader(effect);
                            }

                            string techniqueToUse = bOverrideWithPassedTechnique ?
                                                techniqueName : (bIsDeferredRender ? mInfo.deferredRenderingTechnique : mInfo.nonDeferredRenderingTechnique);
                            effect.CurrentTechnique = effect.Techniques[techniqueToUse];
                        }
                        // Draw comes only after every effect of the mesh has its parameters and
                        // technique set.
                        mesh.Draw();
                    }
                }
                
            }

            // Sphere outlines are drawn after all meshes and use the same visibility array.
            if (RenderBoundingSpheres)
            {
                RenderMeshBSpheres(raceSetupInfo.Drawer, camera, meshesVisibility);
            }
        }

        /// <summary>
        /// finishLine is null before LoadContent and after UnloadContent, so this only works in
        /// between.
        /// </summary>
        public void RenderFinishLine(BaseCamera camera, string techniqueName, Texture2D depthTexture, Texture2D screenRenderTexture)
        {
            finishLine.Render(camera, techniqueName, depthTexture, screenRenderTexture);
        }

        /// <summary>
        /// Each flag is checked on its own, so any combination of overlays can be drawn in one
        /// call.
        /// </summary>
        public void DebugRender()
        {
            if (RenderPhysicsTrack)
            {
                collisionObject.DebugRender(raceSetupInfo.Drawer);
            }
            if (RenderLogicTrack)
            {
                trackLogic.DebugRender(raceSetupInfo.Drawer);
            }
            if (RenderNumMeshesInfo)
            {
                raceSetupInfo.Drawer.DrawTextLine("Num Meshes Rendered = "+numMeshesRendered.ToString());
            }
        }
        #endregion

        #region Collisions for ReSpot
        /// <summary>
        /// Returns the collision-mesh point hit by a vertical segment through pos, reaching 1000
        /// units above and below it. On a miss, or with no collision data, it returns pos with Y
        /// set to 0.
        /// </summary>
        public Vector3 GetPosOnTrack(Vector3 pos)
        {
            float fractionAlongSegment;
            Vector3 intersection = pos;
            Vector3 normaLIntersection;
            Vector3 from = pos + new Vector3(0, 1000.0f, 0);
            // Segment takes an origin and a delta, so this runs from 1000 above pos to 1000 below it.
            Vector3 delta = new Vector3(0, -2000.0f, 0);

            bool collided = false;
            // These null checks let the method run before loading or after unloading; it then
            // falls through to the miss result.
            if (collisionObject != null && collisionObject.Collision != null)
            {
                collided = collisionObject.Collision.SegmentIntersect(
                           out fractionAlongSegment,
                           out intersection,
                           out normaLIntersection,
                           new Segment(from, delta));
            }

            Vector3 respotPos;
            if (!collided)
            {
                respotPos = pos;
                // Miss example: pos (5, 3, 7) becomes (5, 0, 7), so the respot lands at height
                // zero.
                respotPos.Y = 0;
            }
            else
            {
                // Hit example: pos (5, 3, 7) over a surface at height 2 returns the reported
                // intersection, such as (5, 2, 7).
                respotPos = intersection;
            }
            //return the position where the player should be respoted
            return respotPos;
        }
        #endregion

        /// <summary>
        /// visibility is indexed like trackModel.Meshes, and each visible mesh's BoundingSphere
        /// center and radius are passed unchanged to DrawCircle.
        /// </summary>
        private void RenderMeshBSpheres(DrawHelper drawer, BaseCamera camera, bool[] visibility)
        {
            for (int i = 0; i < trackModel.Meshes.Count; ++i)
            {
                if (visibility[i])
                {
                    BoundingSphere bSphere = trackModel.Meshes[i].BoundingSphere;
                    drawer.DrawCircle(bSphere.Center, bSphere.Radius, 8, Color.Purple);
                }
            }
        }

        #region Track Descriptor Files
        /// <summary>
        /// The dummy has no logic file, so LoadContent uses an empty TrackLogic, places the finish
        /// line at the start grid and gets an empty lighting path.
        /// </summary>
        public static TrackDesc CreateDummyTrackDesc()
        {
            TrackDesc desc = new TrackDesc();
            desc.Reset();
            desc.RenderModelFilename = "Tracks/DummyTrack/Render/Plane_Track";
            desc.CollisionModelFilename = "Tracks/DummyTrack/Collisions/Plane_Track";
            desc.LogicTrackFilename = null;
            desc.EnvironmentObjects = new List<EnvironmentObjectDesc>();
            return desc;
        }

        /// <summary>
        /// Returns null on any read or parse exception (which is logged), when CanDeserialize
        /// rejects the root element, or when the result is not a TrackDesc. XML comments in the
        /// file are skipped.
        /// </summary>
        public static TrackDesc Load(string filename)
        {
            TrackDesc desc = null;
            try
            {
                using (StreamReader streamReader = new StreamReader(filename))
                {
                    XmlReaderSettings settings = new XmlReaderSettings();
                    settings.IgnoreComments = true;
                    XmlReader reader = XmlReader.Create(streamReader, settings);
                    XmlSerializer serializer = new XmlSerializer(typeof(TrackDesc));
                    if (serializer.CanDeserialize(reader))
                    {
                        desc = serializer.Deserialize(reader) as TrackDesc;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine("Error loading track from file: " + filename);
                Log.WriteLine(ex.ToString());
                desc = null;
            }
            return desc;
        }

        /// <summary>
        /// Overwrites any existing file; unlike Load, it catches nothing, so I/O and serialization
        /// exceptions reach the caller.
        /// </summary>
        public static void Save(TrackDesc descriptor, string filename)
        {
            StreamWriter writer = new StreamWriter(filename);
            XmlSerializer serializer = new XmlSerializer(typeof(TrackDesc));
            serializer.Serialize(writer, descriptor);
            writer.Close();
        }
        #endregion

    }


}
