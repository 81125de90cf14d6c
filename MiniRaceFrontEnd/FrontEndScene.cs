/*
 * Builds and runs the 3D front-end showroom: a background model plus one entry per available
 * vehicle, lit by one shadowing directional light and viewed through an orbit camera that sways on
 * its own and springs toward a target point. The constructor picks a deferred or non-deferred
 * renderer and creates the camera. LoadContent must run next: it loads the models, reads marker
 * positions from "Dummy" meshes, builds the light and registers RenderScene and RenderSceneAlpha
 * as the renderer's draw callbacks. After that, AssignCarPositions lays the cars out,
 * SetFocusedCar and SetNoFocusedCar move the camera target, and Update and Render run each frame.
 * vehiclesInfo is shared state, indexed in the same order as the list from AvailableVehicles.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using MiniRaceSetupInfo;
using Shared.Graphics;
using Graphics;
using Shared.Utils;
using DirectionalLight = Graphics.DirectionalLight;


namespace MiniRaceFrontEnd
{
    /// <summary>
    /// Owns the renderer, camera, light and per-vehicle display data for the showroom, and exposes
    /// read-only access to them for the visibility pass and the menus.
    /// </summary>
    public class FrontEndScene
    {

        #region Constants
        /// <summary>
        /// Every car gets this yaw in RenderScene, which is pi/3 radians, or 60 degrees.
        /// </summary>
        public const float VehiclesYRotation = MathHelper.Pi/3;

        /// <summary>
        /// In SetFocusedCar, a target whose height differs from the current focus by more than this
        /// makes the camera jump there instead of springing.
        /// </summary>
        public const float LongTransitionYDistance = 10.0f;
        public const float NormalCameraDistance = 10.0f;
        public const float LongTransitionCamDistance = 30.0f;

        public static bool RenderProfiler = false;

        /// <summary>
        /// Copied into renderSettings.LightDirection in LoadContent before the light is built.
        /// Vector3 is a struct, so later edits to this field do not reach the light.
        /// </summary>
        public static Vector3 LightDirection = new Vector3(0.5f, -1, 1.0f);
        public static Color AmbientLightColor = new Color(0.1f, 0.1f, 0.1f);

        #endregion
        #region Attributes
        //render
        GraphicsDevice graphics;
        ContentManager contentManager;
        Model backgroundModel;

        //vehicles
        List<Model> vehicleModels;
        /// <summary>
        /// Indexes vehicleModels and vehiclesInfo. It is -1 after SetNoFocusedCar, and
        /// FocusedVehicle must not be read then, since List indexing with -1 throws.
        /// </summary>
        int focusedVehicleIndex;
        /// <summary>
        /// Built from the background meshes and used only to construct the light. Afterwards
        /// SetFakeSceneBoundingBox replaces the light's box.
        /// </summary>
        BoundingBox sceneBoundingBox;
        /// <summary>
        /// One entry per vehicle in the AvailableVehicles list, in the same order, so index i here
        /// matches index i there.
        /// </summary>
        FrontEndCarInfo[] vehiclesInfo;
        /// <summary>
        /// Filled by FindDummies from markers Dummy0, Dummy1 and Dummy2: the start of the owned-car
        /// row, the start of the for-sale row, and the trophies spot.
        /// </summary>
        Vector3 ownedCarsPos;
        Vector3 buyCarsPos;
        Vector3 trophiesPos;

        //Camera
        public string VEHICLES_ROOT_DIR = GameDirectories.ContentDirectory + "Vehicles\\";
        /// <summary>
        /// Update overwrites yaw and pitch every frame. Only Focus is steered, by UpdateCameraPos.
        /// </summary>
        OrbitModelCamera camera;

        //Lighting
        DirectionalLight light;

        //Cam Interpolation
        Vector3 cameraTarget;
        /// <summary>
        /// Velocity of the camera focus in the spring simulation. It is reset to zero whenever the
        /// focus snaps to its target.
        /// </summary>
        Vector3 cameraVel;

        //Render
        RenderSettings renderSettings;
        BaseRenderer renderer;

        //Visibility
        FrontEndSceneVisibility visibility;

        //Debug info
        DrawHelper drawHelper;
        ProfilerRenderer profilerRender;

        /// <summary>
        /// Seconds accumulated by Update, driving the camera's sine sway.
        /// </summary>
        float time;
        #endregion
        #region Properties

        internal Model BackgroundModel
        {
            get { return backgroundModel; }
        }
        internal List<Model> VehicleModels
        {
            get { return vehicleModels; }
        }
        internal Model FocusedVehicle
        {
            // Indexes vehicleModels, which holds only successfully loaded models, not
            // vehiclesInfo.
            get { return vehicleModels[focusedVehicleIndex]; }
        }
        internal FrontEndCarInfo[] VehiclesInfo
        {
            get { return vehiclesInfo; }
        }

        public OrbitModelCamera Camera
        {
            get { return camera; }
        }
        public DirectionalLight Light
        {
            get { return light; }
        }
        public RenderSettings RenderSettings
        {
            get { return renderSettings; }
        }

        public Vector3 OwnedCarsPos
        {
            get { return ownedCarsPos; }
        }
        public Vector3 BuyCarsPos
        {
            get { return buyCarsPos; }
        }
        public Vector3 TrophiesPos
        {
            get { return trophiesPos; }
        }

        public Vector3 CameraTarget
        {
            get { return cameraTarget; }
        }
        public Vector3 CameraVel
        {
            get { return cameraVel; }
        }
        #endregion
        #region Constructor
        /// <summary>
        /// A HiDef device gets the deferred renderer and any other profile the non-deferred one.
        /// light stays null until LoadContent, so Update and SetRenderParameters must not run
        /// before it.
        /// </summary>
        public FrontEndScene(GraphicsDevice graphics,ContentManager contentManager, GraphicsSetUp graphicsQualitySetup)
        {
            this.graphics = graphics;
            this.contentManager = contentManager;

            renderSettings = new RenderSettings();

            if (graphics.GraphicsProfile == Microsoft.Xna.Framework.Graphics.GraphicsProfile.HiDef)
            {
                renderer = new DeferredRenderer(graphics, contentManager, renderSettings, graphicsQualitySetup);
            }
            else
            {
                renderer = new NonDeferredRenderer(graphics, contentManager, renderSettings, graphicsQualitySetup);
            }
            renderer.CreateRenderTargets();

            camera = new OrbitModelCamera(NormalCameraDistance, MathHelper.ToRadians(30),
                                          MathHelper.ToRadians(-20), new Vector3(0, 1, 0));
            light = null;
            // Target starts equal to the focus, so the spring stays at rest until SetUpCamera or
            // SetFocusedCar gives it somewhere to go.
            cameraTarget = camera.Focus;


            drawHelper = new DrawHelper();
            profilerRender = new ProfilerRenderer();
        }
        #endregion
        #region Public Functions
        /// <summary>
        /// The order matters. Dummies are found before SetUpCamera reads ownedCarsPos, the scene
        /// box exists before the light is built, and the light exists before
        /// SetFakeSceneBoundingBox writes to it. The effects are swapped only after the renderer is
        /// loaded and set up.
        /// </summary>
        public void LoadContent()
        {
            backgroundModel = contentManager.Load<Model>("FrontEnd/Scene/FrontEndScene");

            LoadAllVehicles();
            FindDummies();

            SetUpCamera();
            CalculateSceneBoundingBox();

            renderSettings.LightDirection = LightDirection;
            light = new DirectionalLight(graphics, contentManager, renderSettings.LightDirection, new Color(renderSettings.LightColor), sceneBoundingBox, camera, renderer);
            light.LightEffect.Parameters["DepthBias"].SetValue(.005f);
            // Every car's pos is still the zero default here, since AssignCarPositions can only
            // run once LoadAllVehicles has created the array.
            SetFakeSceneBoundingBox();
            
            renderer.LoadContent();
            renderer.SetUpScene(camera, light, RenderScene, RenderSceneAlpha);
            // Stays off until SetRenderParameters turns it back on.
            renderer.UpdateLightCameraOnRender = false;
            ChangeEffectToModels();
            // Color ids are parameters on the effects just assigned, so this must follow
            // ChangeEffectToModels.
            AssignColorIds();

            visibility = new FrontEndSceneVisibility(this);

            drawHelper.LoadContent(graphics, contentManager);
        }
        /// <summary>
        /// Clears graphics, contentManager and renderSettings along with the models. LoadContent
        /// cannot be rerun on this instance afterwards. drawHelper and profilerRender are kept.
        /// </summary>
        public void UnloadContent()
        {
            backgroundModel = null;
            vehicleModels = null;
            vehiclesInfo = null;
            
            camera = null;
            light = null;

            if (renderer != null)
            {
                renderer.UnloadContent();
                renderer = null;
            }

            visibility = null;

            graphics = null;
            contentManager = null;
            renderSettings = null;
 
        }

        public void SetRenderParameters()
        {
            // Size of one shadow-map texel in texture coordinates. For example, a map 1024 texels
            // wide gives an X of 1/1024.
            Vector2 lightViewPixelSize = new Vector2(1.0f / DirectionalLight.ShadowMapWidth, 1.0f / DirectionalLight.ShadowMapHeight);
            light.LightEffect.Parameters["LightViewPixelSize"].SetValue(lightViewPixelSize);
            light.LightEffect.Parameters["RandomNumbersTexture"].SetValue(light.RandomValuesTexture);
            light.LightEffect.Parameters["DepthBias"].SetValue(.005f);
            light.UpdateLightEffectParameters(FrontEndScene.AmbientLightColor);

            // Re-enables the per-render light camera update that LoadContent switched off.
            renderer.UpdateLightCameraOnRender = true;
            renderer.OnUpdateRenderSettings();
            // Effects and color ids are reapplied after the renderer reacts to the new settings,
            // in the same order as in LoadContent.
            ChangeEffectToModels();
            AssignColorIds();
        }

        public void SetUpCamera()
        {
            // Focus and target are both set, so the camera snaps to the owned-car row with no
            // spring motion.
            camera.Focus = ownedCarsPos;
            cameraTarget = ownedCarsPos;
        }

        public void Update(float dt)
        {
            Profiler.Instance.StartProfiling("FrontEnd Scene Update");
            // Yaw swings between pi-1.2 and pi+1.2 radians. It starts at pi when time is 0 and
            // repeats every 2*pi/0.2, about 31.4 seconds.
            camera.Yaw = MathHelper.Pi-1.2f*(float)Math.Sin(time*0.2f); 
            // Pitch wobbles 0.1 radian around -15 degrees, with a period of about 20.9 seconds.
            camera.Pitch = MathHelper.ToRadians(-15) + 0.1f*(float)Math.Cos(time*0.3f);
            // Advanced after the angles are computed, so the first frame uses time 0.
            time += dt;

            UpdateCameraPos(dt);

            // Rebuilt each frame because the focus and the set of nearby cars change as the camera
            // springs.
            SetFakeSceneBoundingBox();

            // Runs after the focus has moved, so culling uses this frame's camera.
            visibility.UpdateVisibleMeshList();
            Profiler.Instance.EndProfiling("FrontEnd Scene Update");
        }
        public void Render(float dt, RenderTarget2D finalRenderTarget)
        {
            Profiler.Instance.StartProfiling("FrontEnd Scene Rendering");
            // Render the scene from the camera point of view
            renderer.Render(finalRenderTarget, camera, visibility.VisibleMeshes, visibility.VisibleMeshes);

            // Has an empty body, so nothing extra is drawn.
            DebugRender();

            Profiler.Instance.EndProfiling("FrontEnd Scene Rendering");
        }

        void DebugRender()
        {
        }

        #endregion
        #region Rendering
        /// <summary>
        /// Called back by the renderer once per pass with that pass's technique name. parameters
        /// and humanPlayerIndex are ignored, and cars whose model failed to load are skipped.
        /// </summary>
        public void RenderScene(string techniqueName, List<PairParameterName> parameters, int humanPlayerIndex)
        {
            RenderBackgroundModel(techniqueName);

            for (int i = 0; i < vehiclesInfo.Length; i++)
            {
                Model model = vehiclesInfo[i].model;
                if (model != null)
                {
                    //Set car color
                    foreach (ModelMesh modelMesh in model.Meshes)
                    {
                        foreach (Effect effect in modelMesh.Effects)
                        {
                            // The diffuse color is set right before each car is drawn.
                            // ContentManager returns one shared Model for repeated loads of the
                            // same asset, so two cars using one file still show their own colors.
                            effect.Parameters["DiffuseColor"].SetValue(vehiclesInfo[i].color.ToVector4());
                        }
                    }

                    // Rotation first, then the car's position is written into the translation row.
                    Matrix worldMatrix = Matrix.CreateRotationY(VehiclesYRotation);
                    worldMatrix.Translation = vehiclesInfo[i].pos;

                    ModelRenderHelper.RenderModel(techniqueName, camera, model, worldMatrix);

                }
            }

        }
        /// <summary>
        /// Empty, so the transparent pass draws nothing.
        /// </summary>
        public void RenderSceneAlpha(string techniqueName, List<PairParameterName> parameters, int humanPlayerIndex, Texture2D depthTexture, Texture2D screenRenderTexture)
        {

        }


        /// <summary>
        /// Draws each background mesh with its absolute bone transform as World. The Dummy marker
        /// meshes are skipped, and each effect's technique is looked up through
        /// BaseRenderer.UpdateTechniqueName.
        /// </summary>
        void RenderBackgroundModel(string techniqueName)
        {
            Matrix viewProj = camera.ViewMatrix * camera.ProjMatrix;

            Matrix[] bones = new Matrix[backgroundModel.Bones.Count];
            backgroundModel.CopyAbsoluteBoneTransformsTo(bones);

            foreach (ModelMesh modelMesh in backgroundModel.Meshes)
            {
                if (modelMesh.Name.StartsWith("Dummy"))
                {
                    continue;
                }
                foreach (Effect effect in modelMesh.Effects)
                {
                    effect.Parameters["World"].SetValue(bones[modelMesh.ParentBone.Index]);
                    effect.Parameters["ViewProj"].SetValue(viewProj);
                    string techName = BaseRenderer.UpdateTechniqueName(techniqueName, effect);
                    effect.CurrentTechnique = effect.Techniques[techName];
                }
                modelMesh.Draw();
            }
        }
        #endregion
        #region Private Functions
        /// <summary>
        /// Grows a box out from the first mesh's center to cover every mesh's bounding sphere, with
        /// each radius cut to a tenth. For example, a sphere centered at (2,0,0) with radius 10
        /// adds x from 1 to 3.
        /// </summary>
        void CalculateSceneBoundingBox()
        {
            if (backgroundModel == null || backgroundModel.Meshes.Count == 0)
            {
                // With no model or no meshes, the result is the default box.
                sceneBoundingBox = new BoundingBox();
                return;
            }

            sceneBoundingBox = new BoundingBox(backgroundModel.Meshes[0].BoundingSphere.Center,
                                               backgroundModel.Meshes[0].BoundingSphere.Center);

            foreach (ModelMesh modelMesh in backgroundModel.Meshes)
            {
                BoundingSphere sphere = modelMesh.BoundingSphere;
                sphere.Radius *= .1f;

                if (sceneBoundingBox.Min.X > sphere.Center.X - sphere.Radius)
                {
                    sceneBoundingBox.Min.X = sphere.Center.X - sphere.Radius;
                }
                if (sceneBoundingBox.Min.Y > sphere.Center.Y - sphere.Radius)
                {
                    sceneBoundingBox.Min.Y = sphere.Center.Y - sphere.Radius;
                }
                if (sceneBoundingBox.Min.Z > sphere.Center.Z - sphere.Radius)
                {
                    sceneBoundingBox.Min.Z = sphere.Center.Z - sphere.Radius;
                }

                if (sceneBoundingBox.Max.X < sphere.Center.X + sphere.Radius)
                {
                    sceneBoundingBox.Max.X = sphere.Center.X + sphere.Radius;
                }
                if (sceneBoundingBox.Max.Y < sphere.Center.Y + sphere.Radius)
                {
                    sceneBoundingBox.Max.Y = sphere.Center.Y + sphere.Radius;
                }
                if (sceneBoundingBox.Max.Z < sphere.Center.Z + sphere.Radius)
                {
                    sceneBoundingBox.Max.Z = sphere.Center.Z + sphere.Radius;
                }
            }
        }
        /// <summary>
        /// Starts with a 10 by 4 by 10 box around the focus (±5 in X and Z, 0 to 4 in Y). It then
        /// widens it to cover the same-size box around each car within MaxDistanceToRenderCarSq of
        /// the focus. With the focus at the origin and a near car at (8,0,0), X spans -5 to 13.
        /// </summary>
        void SetFakeSceneBoundingBox()
        {
            BoundingBox carBoundingBox = new BoundingBox(new Vector3(-5,0,-5),new Vector3(5,4,5));
            BoundingBox boundingBox = new BoundingBox(camera.Focus + carBoundingBox.Min, camera.Focus + carBoundingBox.Max);

            Vector3 camFocus = camera.Focus;

            for (int i = 0; i < vehiclesInfo.Length; i++)
            {
                // Compute square distance of the object from the camera focus
                float distSquared = (camFocus - vehiclesInfo[i].pos).LengthSquared();

                // The distance is compared squared, to avoid a square root.
                if (distSquared < FrontEndSceneVisibility.MaxDistanceToRenderCarSq)
                {
                    BoundingBox vehicleBoundingBox = new BoundingBox(vehiclesInfo[i].pos + carBoundingBox.Min,
                                                                     vehiclesInfo[i].pos + carBoundingBox.Max);

                    if (boundingBox.Min.X > vehicleBoundingBox.Min.X)
                    {
                        boundingBox.Min.X = vehicleBoundingBox.Min.X;
                    }
                    if (boundingBox.Min.Y > vehicleBoundingBox.Min.Y)
                    {
                        boundingBox.Min.Y = vehicleBoundingBox.Min.Y;
                    }
                    if (boundingBox.Min.Z > vehicleBoundingBox.Min.Z)
                    {
                        boundingBox.Min.Z = vehicleBoundingBox.Min.Z;
                    }

                    if (boundingBox.Max.X < vehicleBoundingBox.Max.X)
                    {
                        boundingBox.Max.X = vehicleBoundingBox.Max.X;
                    }
                    if (boundingBox.Max.Y < vehicleBoundingBox.Max.Y)
                    {
                        boundingBox.Max.Y = vehicleBoundingBox.Max.Y;
                    }
                    if (boundingBox.Max.Z < vehicleBoundingBox.Max.Z)
                    {
                        boundingBox.Max.Z = vehicleBoundingBox.Max.Z;
                    }
                }
            }

            // The light now gets this small box in place of the whole-scene box.
            light.SceneBoundingBox = boundingBox;
        }
        /// <summary>
        /// The background switches to the renderer's scene effect and every loaded vehicle to its
        /// vehicle effect. A null vehicleModels counts as zero vehicles.
        /// </summary>
        void ChangeEffectToModels()
        {
            ModelRenderHelper.ChangeEffectUsedByModel(backgroundModel,renderer.RenderEffect);
            int vehicleModelsCount = vehicleModels == null ? 0 : vehicleModels.Count;
            for (int i = 0; i < vehicleModelsCount; i++)
            {
                ModelRenderHelper.ChangeEffectUsedByModel(vehicleModels[i],renderer.VehiclesEffect);
            }
        }
        /// <summary>
        /// Numbers meshes from 1 and encodes the number in base 32 into color channels. For
        /// background mesh n, r = (n%32)*8, g = (n/32%32)*8 and b = (n/1024%32)*8, so n=33 gives
        /// (8,8,0). Starting at 1 keeps every mesh off pure black.
        /// </summary>
        void AssignColorIds()
        {
            int count = 0;
            foreach (ModelMesh modelMesh in backgroundModel.Meshes)
            {
                count++;
                int val = count;
                byte r = (byte)((val % 0x20) * 8);
                val /= 0x20;
                byte g = (byte)((val % 0x20) * 8);
                val /= 0x20;
                byte b = (byte)((val % 0x20) * 8);

                Color meshColorId = new Color(r, g, b);
                modelMesh.Effects[0].Parameters["MeshColorId"].SetValue(meshColorId.ToVector4());
            }

            int modelCount = 0;
            foreach (Model vehicleModel in vehicleModels)
            {
                modelCount++;
                count = 0;
                foreach (ModelMesh modelMesh in vehicleModel.Meshes)
                {
                    count++;
                    int val = count;
                    byte r = (byte)((val % 0x20) * 8);
                    val /= 0x20;
                    byte g = (byte)((val % 0x20) * 8);
                    // For vehicles, blue carries the model's 1-based position times 2, and red and
                    // green carry the mesh number. Only the first effect of each mesh receives the
                    // id.
                    byte b = (byte)(modelCount * 2);

                    Color meshColorId = new Color(r, g, b);
                    modelMesh.Effects[0].Parameters["MeshColorId"].SetValue(meshColorId.ToVector4());
                }
            }
        }

        /// <summary>
        /// When the settings ask for it, overlays one intermediate texture, from the renderer or
        /// the light, into PartialPictureRect with PartialPictureAlpha. States with no case leave
        /// the texture null, so nothing is drawn.
        /// </summary>
        void RenderPartialPicture()
        {
            if (renderSettings.RenderPartialPicture && renderSettings.PartialPictureToRender != DebugRenderStates.None)
            {
                Texture2D textureToDraw = null;

                switch (renderSettings.PartialPictureToRender)
                {
                    case DebugRenderStates.Normals:
                        textureToDraw = renderer.NormalDepthRenderTargetTexture;
                        break;
                    case DebugRenderStates.SceneBeforePostProcess:
                        textureToDraw = renderer.ColorRenderTargetTexture;
                        break;
                    case DebugRenderStates.Edges:
                        textureToDraw = renderer.EdgesRenderTargetTexture;
                        break;
                    case DebugRenderStates.ColorId:
                        textureToDraw = renderer.ColorIdTargetTexture;
                        break;
                    case DebugRenderStates.Depth:
                        textureToDraw = renderer.DepthRenderTargetTexture;
                        break;
                    case DebugRenderStates.Lighting:
                        textureToDraw = renderer.LightingRenderTargetTexture;
                        break;
                    case DebugRenderStates.LightView:
                        textureToDraw = light.LightViewTexture;
                        break;
                    case DebugRenderStates.LightViewBlurred:
                        textureToDraw = light.LightViewBlurredTexture;
                        break;
                    case DebugRenderStates.ShadowMap:
                        textureToDraw = light.ShadowMapTexture;
                        break;
                    case DebugRenderStates.ShadowMapBlurred:
                        textureToDraw = light.ShadowMapBlurredTexture;
                        break;
                }

                if (textureToDraw != null)
                {
                    Color color = new Color(1, 1, 1, renderSettings.PartialPictureAlpha);

                    renderer.SpriteBatch.Begin();
                    renderer.SpriteBatch.Draw(textureToDraw, renderSettings.PartialPictureRect, color);
                    renderer.SpriteBatch.End();
                }
            }
        }
        /// <summary>
        /// Loads every listed vehicle. A load that throws is logged and the entry keeps a null
        /// model. vehicleModels gets only the models that loaded, so it can be shorter than
        /// vehiclesInfo. Each loaded model is also stored back on its VehicleDesc.
        /// </summary>
        void LoadAllVehicles()
        {
            vehicleModels = new List<Model>();
            ReadOnlyCollection<VehicleDesc> vehicleList = AvailableVehicles.GetListOfVehicles(ClassLimitation.AnyCar);

            vehiclesInfo = new FrontEndCarInfo[vehicleList.Count];


            for (int i = 0; i < vehicleList.Count; i++)
            {
                VehicleDesc carParameters = vehicleList[i];
                vehiclesInfo[i].name = carParameters.Name;
                // The vehicle's ColorIndex picks its starting color from the shared palette.
                vehiclesInfo[i].color = AvailableVehicles.AvailableColorsToSelect[carParameters.ColorIndex];
                vehiclesInfo[i].model = null;

                string modelname = carParameters.ModelFilename;
                try
                {
                    Model vehicleModel = contentManager.Load<Model>(modelname);
                    if (vehicleModel != null)
                    {
                        vehicleModels.Add(vehicleModel);
                    }
                    vehiclesInfo[i].model = vehicleModel;
                    carParameters.Model = vehicleModel;
                }
                catch (Exception e)
                {
                    Log.WriteLine("Error trying to open car model " + modelname + ". No car will be loaded from there. Details next line");
                    Log.WriteLine(e.ToString());
                }
            }
            focusedVehicleIndex = 0;
        }
        /// <summary>
        /// Reads the single character after the "Dummy" prefix as the marker number, so Dummy12
        /// counts as 1. Numbers other than 0, 1 and 2, and non-digits, are ignored. Positions come
        /// from the translation of the absolute bone transform.
        /// </summary>
        void FindDummies()
        {
            Matrix[] bones = new Matrix[backgroundModel.Bones.Count];
            backgroundModel.CopyAbsoluteBoneTransformsTo(bones);

            for (int i = 0; i < backgroundModel.Meshes.Count; i++)
            {
                ModelMesh mesh = backgroundModel.Meshes[i];
                string name = mesh.Name;

                if (name.StartsWith("Dummy"))
                {
                    // look for the node name
                    string digit = name[5].ToString();
                    int dummyNumber = -1;

                    if (StringUtils.AtoI(digit, out dummyNumber))
                    {
                        Vector3 pos = bones[mesh.ParentBone.Index].Translation;

                        switch (dummyNumber)
                        {
                            case 0: ownedCarsPos = pos; break;
                            case 1: buyCarsPos = pos; break;
                            case 2: trophiesPos = pos; break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Matches the name against the vehicle list, ignoring case. If there is no match, or the
        /// index is not below vehicleModels.Count, the previous focus is kept. The focused car's
        /// color is then overwritten and it becomes the camera target. If the focus is -1 and there
        /// is no match, nothing changes.
        /// </summary>
        public void SetFocusedCar(string name, Color color)
        {
            
            ReadOnlyCollection<VehicleDesc> vehicleList = AvailableVehicles.GetListOfVehicles(ClassLimitation.AnyCar);
            string nameLower = name.ToLower();

            int foundIndex = -1;
            for (int i = 0; i < vehicleList.Count && foundIndex < 0; i++)
            {
                string carname = vehicleList[i].Name.ToLower();
                if (nameLower == carname)
                {
                    foundIndex = i;
                }
            }

            if (foundIndex >= 0 && foundIndex < vehicleModels.Count)
            {
                focusedVehicleIndex = foundIndex;
            }

            if (focusedVehicleIndex>=0)
            {
                cameraTarget = vehiclesInfo[focusedVehicleIndex].pos;
                vehiclesInfo[focusedVehicleIndex].color = color;
                if (Math.Abs(cameraTarget.Y - camera.Focus.Y) > LongTransitionYDistance)
                {
                    // On a large height change the focus jumps straight to the target, so the
                    // spring has no distance left and snaps on the next Update.
                    camera.Focus = cameraTarget;
                }
            }
          
        }

        /// <summary>
        /// Afterwards SetFocusedCar can only set a focus again by finding a name.
        /// </summary>
        public void SetNoFocusedCar()
        {
            focusedVehicleIndex = -1;
            visibility.UpdateVisibleMeshList();
        }

        /// <summary>
        /// First puts every car in the for-sale row, 8 units apart along X in list order. Then each
        /// owned car, matched by exact name, moves to the owned row with its profile color. Owned
        /// cars A and B land at ownedCarsPos and ownedCarsPos + (8,0,0). Their old for-sale slots
        /// stay empty.
        /// </summary>
        public void AssignCarPositions(UserProfile userProfile)
        {
            Vector3 currentOwnedCarPos = ownedCarsPos;
            Vector3 currentBuyCarPos = buyCarsPos;

            ReadOnlyCollection<VehicleDesc> vehicleList = AvailableVehicles.GetListOfVehicles(ClassLimitation.AnyCar);

            int i;
            for (i = 0; i < vehicleList.Count; i++)
            {
                // Indexes vehiclesInfo by the list count, so it relies on both having the same
                // length, as LoadAllVehicles sets up.
                vehiclesInfo[i].owned = false;
                vehiclesInfo[i].pos = currentBuyCarPos;
                currentBuyCarPos.X += 8;

            }

            List<VehicleDesc> ownedCars = userProfile.SeasonModeInfo.GarageInfo.OwnedCars;

            for (int c = 0; c < ownedCars.Count; c++)
            {
                int j = 0;
                for (; j < vehiclesInfo.Length; j++)
                {
                    if (ownedCars[c].Name == vehiclesInfo[j].name)
                    {
                        break;
                    }
                }
                // Owned names that are not in the list are skipped. A repeated name matches the
                // same entry again, moving it to the later slot.
                if (j < vehiclesInfo.Length)
                {
                    vehiclesInfo[j].owned = true;
                    vehiclesInfo[j].pos = currentOwnedCarPos;
                    vehiclesInfo[j].color = AvailableVehicles.AvailableColorsToSelect[ownedCars[c].ColorIndex];
                    currentOwnedCarPos.X += 8;
                }

            }
        }

        /// <summary>
        /// Exact, case-sensitive name match. An unknown name returns the start of the owned row.
        /// </summary>
        public Vector3 GetVehiclePos(string name)
        {
            for (int i = 0; i < vehiclesInfo.Length; i++)
            {
                if (vehiclesInfo[i].name == name)
                {
                    return vehiclesInfo[i].pos;
                }
            }
            return ownedCarsPos;
        }

        /// <summary>
        /// Damped spring with stiffness 8 and damping 6, stepped with constant acceleration over
        /// dt. With the target 10 units away and no velocity, the acceleration is 80, so a 1/60 s
        /// step moves the focus about 0.011.
        /// </summary>
        void UpdateCameraPos(float dt)
        {
            //Eulers method to simulate the spring equations
            Vector3 focus = camera.Focus;

            float lengthSquared = (cameraTarget -focus).LengthSquared();

            // Within about 0.03 units (the square root of 0.001) the focus snaps to the target and
            // stops.
            if (lengthSquared<0.001f)
            {
                camera.Focus = cameraTarget;
                cameraVel = Vector3.Zero;
                return;
            }

            Vector3 acceleration = 8 * (cameraTarget - focus) - 6 * cameraVel;

            // Caps the acceleration magnitude at 1000, since 1000000 is 1000 squared.
            if (acceleration.LengthSquared() > 1000000)
            {
                acceleration.Normalize();
                acceleration *= 1000;
            }
            focus += cameraVel * dt + 0.5f * acceleration * dt * dt;

            camera.Focus = focus;
            // Velocity is updated after the position, so the position step uses the old velocity.
            cameraVel += acceleration * dt;

        }
        #endregion
        /// <summary>
        /// A value type, so code writes vehiclesInfo[i].field in place. Copying an entry into a
        /// local and editing that would leave the array unchanged.
        /// </summary>
        public struct FrontEndCarInfo
        {
            public string name;
            public Vector3 pos;
            public bool owned;
            public Model model;
            public Color color;
        }
    }

}
