/*
 * Runs one race from loading to teardown: it builds the renderer, physics, AI, players, track,
 * cameras, HUD and metrics, then drives them each frame and reports back to the menu. The
 * constructor creates the managers that need no content, LoadContent builds the rest in a fixed
 * dependency order, and UnloadContent releases them, so LoadContent must run before Update, Render
 * or UnloadContent. Each Update copies state from one manager into the next one's Input object
 * (player input, respot, AI, players, skid marks), then integrates physics last. Render builds
 * per-camera visibility lists and hands the renderer two callbacks, RenderScene and
 * RenderAlphaScene, which draw the track and vehicles once per human view.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Graphics;
using Shared.Graphics;
using MiniRaceSetupInfo;
using PlayerInput;
using PlayerLogic;
using TrackLogic;
using AI;
using JigLibX.Physics;
using Shared.Utils;
using Metrics;
using Shared.Input;
using Shared.Physics;
using DirectionalLight = Graphics.DirectionalLight;

namespace MiniRaceGame
{
    public class MiniRace
    {
        private ContentManager contentManager;
        private ProfilerRenderer profilerRender;
        private RaceSetupInfo setupInfo;
        private RaceResultsInfo resultsInfo;
        private PhysicsSystem physicsSystem;
        private BaseRenderer renderer;
        /// <summary>
        /// One visibility set per rendered human view, indexed like the player cameras; sized in
        /// LoadContent to at least one entry even when no human plays.
        /// </summary>
        private SceneVisibility[] sceneVisibility;
        /// <summary>
        /// Visibility set built from the light's camera, used for the shadow map pass.
        /// </summary>
        private SceneVisibility shadowMapVisibility;
        private CamerasManager camerasManager;
        private DirectionalLight light;
        private AIManager aiManager;
        private AIManagerInput aiManagerInput;
        private AIManagerOutput aiManagerOutput;
        private RaceHud raceHud;
        private PlayerInputManager playerInputManager;
        /// <summary>
        /// One flag per player, rebuilt each frame by FillPlayerInputInput, telling the input
        /// manager whether that player's controls are live.
        /// </summary>
        private bool[] playerInputInput;
        private PlayerManager playerManager;
        private RespotManager respotManager;
        private SkidMarksManager skidMarksManager;
        private DebugGameInfoManager debugInfoManager;
        private RaceScriptPlayer raceScriptPlayer;
        private Track track;
        /// <summary>
        /// When true, Update stops all sounds and returns before any simulation step, freezing the
        /// race; the HUD is not updated in that state.
        /// </summary>
        private bool debugPause;

        public ProfilerRenderer ProfilerRender { get { return profilerRender; } }
        public RaceSetupInfo SetupInfo { get { return setupInfo; } }
        public RaceResultsInfo ResultsInfo { get { return resultsInfo; } }
        public PhysicsSystem PhysicsSystem { get { return physicsSystem; } }
        public ContentManager ContentManager { get { return contentManager; } }
        /// <summary>
        /// The device comes from the setup info, so it is available from construction onwards,
        /// before LoadContent.
        /// </summary>
        public GraphicsDevice GraphicsDevice { get { return setupInfo.Graphics; } }
        public RenderSettings RenderSettings { get { return renderSettings; } }
        public SceneVisibility[] SceneVisibility { get { return sceneVisibility; } }
        public SceneVisibility ShadowMapVisibility { get { return shadowMapVisibility; } }
        /// <summary>
        /// Valid only after LoadContent creates the cameras manager.
        /// </summary>
        public BaseCamera Camera { get { return camerasManager.CurrentCamera; } }
        public DirectionalLight Light { get { return light; } }
        public DebugGameInfoManager DebugInfoManager { get { return debugInfoManager; } }
        public Track Track { get { return track; } }
        public AIManager AIManager { get { return aiManager; } }
        public RaceHud RaceHud { get { return raceHud; } }
        public PlayerInputManager PlayerInputManager { get { return playerInputManager; } }
        public PlayerManager PlayerManager { get { return playerManager; } }
        public RespotManager RespotManager { get { return respotManager; } }
        public SkidMarksManager SkidMarksManager { get { return skidMarksManager; } }
        public CamerasManager CamerasManager { get { return camerasManager; } }
        internal RaceScriptPlayer RaceScriptPlayer { get { return raceScriptPlayer; } }
        /// <summary>
        /// Read through the player manager, so this throws if used before LoadContent.
        /// </summary>
        public RaceState RaceState { get { return playerManager.RaceState; } }
        public BaseRenderer Renderer { get { return renderer; } }
        internal Effect RenderEffect { get { return renderer.RenderEffect; } }

        public bool DebugPause { get { return debugPause; } set { debugPause = value; } }

        public bool ShowProfiler { get; set; }

        /// <summary>
        /// Shared by the renderer, the light and the live editor; edits through the editor reach
        /// the renderer and light via OnUpdateRenderSettings.
        /// </summary>
        private RenderSettings renderSettings = new RenderSettings();

        public MiniRace(ContentManager content, RaceSetupInfo raceSetupInfo, RaceResultsInfo raceResultsInfo)
        {
            contentManager = content;

            setupInfo = raceSetupInfo;
            resultsInfo = raceResultsInfo;

            debugPause = false;
            ShowProfiler = false;
            profilerRender = new ProfilerRenderer();

            // This allows us to change the profiler metrics from the HUD in real time
            Shared.LiveParamsEditor.LiveEditorInGameManager.Instance.RegisterObject("Profile Render Parameters", profilerRender.Parameters);

            // The HUD receives this race object, and its back-to-menu and restart events are
            // routed to the handlers at the end of the class, which write metrics before raising
            // this class's own events.
            raceHud = new RaceHud(this);

            raceHud.GoBackToMenuEvent += OnGoBackToMenu;
            raceHud.RestartRaceEvent += OnRestartRace;

            // The AI manager keeps these input and output objects; FillAIManagerInput writes into
            // the same input instance every frame.
            aiManagerInput = new AIManagerInput(raceSetupInfo);
            aiManagerOutput = new AIManagerOutput(raceSetupInfo);

            aiManager = new AIManager(raceSetupInfo, aiManagerInput, aiManagerOutput);

            debugInfoManager = new DebugGameInfoManager(this);
            raceScriptPlayer = new RaceScriptPlayer(this);

            // HiDef devices get the deferred renderer; any other profile, such as Reach, falls
            // back to the non-deferred one. Both take the same settings object, so later live
            // edits reach whichever is active.
            if (GraphicsDevice.GraphicsProfile == GraphicsProfile.HiDef)
            {
                renderer = new DeferredRenderer(GraphicsDevice, content, renderSettings, setupInfo.GraphicsQualitySetup);
            }
            else
            {
                renderer = new NonDeferredRenderer(GraphicsDevice, contentManager, renderSettings, setupInfo.GraphicsQualitySetup);
            }

            // Physics is set up here rather than in LoadContent, so the system exists before the
            // track and vehicles are created; both steps are virtual so a derived race can change
            // them.
            InitializePhysics();
            LogSetupMetrics();
        }

        protected virtual void InitializePhysics()
        {
            // UnloadContent later clears the static PhysicsSystem.CurrentPhysicsSystem reference
            // along with this field.
            physicsSystem = new PhysicsSystem();

            // Simple/fast SAP system 
            physicsSystem.CollisionSystem = new JigLibX.Collision.CollisionSystemSAP();

            // Freezing lets bodies that have come to rest stop being simulated until something
            // disturbs them.
            physicsSystem.EnableFreezing = true;
            physicsSystem.SolverType = JigLibX.Physics.PhysicsSystem.Solver.Normal;

            // Use continuous collision detection
            physicsSystem.CollisionSystem.UseSweepTests = true;

            // the lower the less performance, but more accurate
            physicsSystem.NumCollisionIterations = 10;
            physicsSystem.NumContactIterations = 10;
            physicsSystem.NumPenetrationRelaxtionTimesteps = 15;
        }

        /// <summary>
        /// Writes one race-level setup event, then one event per configured player tagged with its
        /// index, e.g. three players give four events.
        /// </summary>
        protected virtual void LogSetupMetrics()
        {
            MetricsManager metricsManager = MetricsManager.Instance;

            RaceSetupLog raceSetupLog = new RaceSetupLog(setupInfo);

            metricsManager.AddEventLog(raceSetupLog);

            for (int i = 0; i < setupInfo.NumberOfPlayers; ++i)
            {
                PlayerSetupLog playerSetupLog = new PlayerSetupLog(setupInfo.PlayerInfos[i], i);
                metricsManager.AddEventLog(playerSetupLog);
            }
        }

        /// <summary>
        /// Creation order matters: the input manager needs the AI manager, the player manager needs
        /// the track's logic, respot needs the track, and the effect, colour-id and lighting steps
        /// need models, cameras and renderer effects to exist.
        /// </summary>
        public virtual void LoadContent()
        {
            renderer.LoadContent();

            playerInputManager = new PlayerInputManager(setupInfo, aiManager);

            // Sized from the setup count; FillPlayerInputInput resizes it if the player manager
            // reports a different count.
            playerInputInput = new bool[setupInfo.NumberOfPlayers];

            track = new Track(setupInfo);
            track.LoadContent(contentManager);

            playerManager = new PlayerManager(setupInfo, playerInputManager, track.TrackLogic);
            playerManager.LoadContent(contentManager);

            // Find the human player
            foreach (Player player in playerManager.Players)
            {
                if (player.IsHuman)
                {
                    // Only human players feed lap completions to the HUD; UnloadContent removes
                    // the same handlers.
                    player.LapFinishedEvent += raceHud.OnLapFinished;
                }
            }

            respotManager = new RespotManager(track, setupInfo);

            skidMarksManager = new SkidMarksManager(setupInfo);

            // For debug reasons we want to be able to see spectator mode, so try at least to put 1 human player
            int numHumanPlayersToRender = Math.Max(1, playerInputManager.NumHumanPlayers);
            
            // Skid mark content is sized per rendered view, using the count that is forced to at
            // least one.
            skidMarksManager.LoadContent(contentManager, numHumanPlayersToRender);

            camerasManager = new CamerasManager(this);
            camerasManager.LoadContent();

            // Create one scene visibility per player
            sceneVisibility = new SceneVisibility[numHumanPlayersToRender];

            // Each entry is matched by index with camerasManager.GetPlayerCamera(i) in Render and
            // with the humanPlayerIndex the renderer passes to RenderScene.
            for (int i = 0; i < numHumanPlayersToRender; ++i)
            {
                sceneVisibility[i] = new SceneVisibility(track, playerManager);
            }

            shadowMapVisibility = new SceneVisibility(track, playerManager);

            raceHud.LoadResources(contentManager);

            // With two humans each view is half width and full height; with three or four it is
            // half width and half height, e.g. a 1280x720 back buffer and three humans give
            // 640x360 targets.
            if (playerInputManager.NumHumanPlayers > 1)
            {
                int halfScreenWidth = setupInfo.GraphicsQualitySetup.backBufferWidth / 2;
                int viewHeight = playerInputManager.NumHumanPlayers > 2 ? setupInfo.GraphicsQualitySetup.backBufferHeight / 2 : setupInfo.GraphicsQualitySetup.backBufferHeight;

                renderer.CreateMultiScreenRenderTargets(playerInputManager.NumHumanPlayers, halfScreenWidth, viewHeight);
            }
            else
            {
                renderer.CreateRenderTargets();
            }

            // Must run before AssignColorIdsToMeshes, because the colour ids are written into the
            // first effect of each mesh, which is the renderer effect assigned here.
            ChangeEffectToModels();

            AssignColorIdsToMeshes();

            // InitLighting needs the track collision data, the current camera and the renderer,
            // and creates the light that SetUpGraphicsSettings then configures.
            InitLighting();

            SetUpGraphicsSettings();

            // The renderer keeps the two delegates and calls them back with a technique name and a
            // human player index for each view it draws.
            renderer.SetUpScene(camerasManager.CurrentCamera, light, new RenderScene(RenderScene), new RenderAlphaScene(RenderAlphaScene));

            // Register global live params
            Shared.LiveParamsEditor.LiveEditorInGameManager.Instance.RegisterObject("Render Settings", renderSettings, OnUpdateRenderSettings);

            aiManager.LoadConfig();

            // Leaves the back buffer as the active target after the setup above.
            GraphicsDevice.SetRenderTarget(null);
        }

        /// <summary>
        /// Undoes LoadContent: event handlers and live-editor registrations are removed first,
        /// while the players and settings objects still exist, then each manager is released and
        /// its field cleared, ending with the renderer and the light.
        /// </summary>
        public virtual void UnloadContent()
        {
            // Unregister event
            foreach (Player player in playerManager.Players)
            {
                if (player.IsHuman)
                {
                    player.LapFinishedEvent -= raceHud.OnLapFinished;
                }
            }

            Shared.LiveParamsEditor.LiveEditorInGameManager.Instance.UnregisterObject(renderSettings);
            Shared.LiveParamsEditor.LiveEditorInGameManager.Instance.UnregisterObject(profilerRender.Parameters);
            
            respotManager.Release();
            respotManager = null;

            track.UnloadContent();
            track = null;

            raceHud.UnloadResources();
            raceHud = null;

            camerasManager.Release();
            camerasManager = null;

            skidMarksManager.UnloadContent();
            skidMarksManager = null;

            playerManager.UnloadContent();
            playerManager = null;

            playerInputManager.Release();
            playerInputManager = null;

            aiManager.Release();
            aiManager = null;

            aiManagerInput = null;
            aiManagerOutput = null;

            debugInfoManager.Release();
            raceScriptPlayer.Release();

            debugInfoManager = null;
            raceScriptPlayer = null;

            physicsSystem = null;
            // Clears the static current-system reference as well as this field.
            PhysicsSystem.CurrentPhysicsSystem = null;

            renderer.UnloadContent();
            renderer = null;

            light.Dispose();
            light = null;
        }

        private void SetInitialShaderParameters()
        {
            // Set the values of shader parameters that never change throughout the race
            // (This will avoid setting duplicate constants more than once per frame
            // which is both avoidable and a perf hit)

            Vector2 lightViewPixelRatio = new Vector2(1.0f / DirectionalLight.ShadowMapWidth, 1.0f / DirectionalLight.ShadowMapHeight);

            // These values stay the same for the whole race, so they are set once here instead of
            // every frame.
            light.LightEffect.Parameters["LightViewPixelSize"].SetValue(lightViewPixelRatio);
            light.LightEffect.Parameters["RandomNumbersTexture"].SetValue(light.RandomValuesTexture);
            light.LightEffect.Parameters["DepthBias"].SetValue(0.001f);

            // The track and every player receive the same texel size and random texture for their
            // own shadow sampling.
            track.SetInitialShaderParameters(lightViewPixelRatio, light.RandomValuesTexture, null);

            foreach (Player player in playerManager.Players)
            {
                player.SetInitialShaderParameters(lightViewPixelRatio, light.RandomValuesTexture, null);
            }
        }

        public event MiniRaceDelegate GoBackToMenuEvent;
        public event MiniRaceDelegate RestartRaceEvent;

        public virtual void Update(GameTime gameTime, float timeScale)
        {
            // the time since Update was called last
            float elapsedTimeInSecs = (float)gameTime.ElapsedGameTime.TotalSeconds * timeScale;

            Profiler profiler = Profiler.Instance;

            // While the HUD is paused only the HUD advances; sounds are stopped each frame and
            // physics, AI and players stay frozen.
            if (raceHud.Paused)
            {
                profiler.StartProfiling("Pause Update", Color.LightGreen);

                raceHud.Update(elapsedTimeInSecs);

                playerManager.StopAllSounds();

                profiler.EndProfiling("Pause Update");

                return;
            }

            if (debugPause)
            {
                playerManager.StopAllSounds();

                return;
            }

            // The steps below form a chain: each Fill method copies the latest state into a
            // manager's Input before that manager updates, so respot sees this frame's throttle
            // and brake, and the player manager sees this frame's respot output.
            track.Update(elapsedTimeInSecs);

            FillPlayerInputInput(elapsedTimeInSecs);
            playerInputManager.Update(elapsedTimeInSecs, playerInputInput);

            FillRespotManagerInput(elapsedTimeInSecs);
            respotManager.Update();

            // Reads the respot output just produced above, so it must stay after
            // respotManager.Update.
            CheckForRespotMetrics();

            profiler.StartProfiling("AI Update", Color.LightGreen);
            FillAIManagerInput(elapsedTimeInSecs);
            aiManager.Update(aiManagerInput, aiManagerOutput);
            profiler.EndProfiling("AI Update");

            profiler.StartProfiling("Player Update", Color.LightGreen);
            FillPlayerManagerInput(elapsedTimeInSecs);
            playerManager.Update();
            profiler.EndProfiling("Player Update");

            profiler.StartProfiling("SkidMarks Manager Update", Color.LightGreen);
            FillSkidMarksManagerInput(elapsedTimeInSecs);
            skidMarksManager.Update(skidMarksManager.Input);
            profiler.EndProfiling("SkidMarks Manager Update");

            raceScriptPlayer.Update(elapsedTimeInSecs);
            
            // camera update below, so we have the correct vehicles positions
            camerasManager.Update(elapsedTimeInSecs);

            // HUD's update goes after playerManager's and camerasManager's updates so it can work with the correct, most up-to-date data
            raceHud.Update(elapsedTimeInSecs);

            // physics should be last in the update process (but before debug info), so we render and the player controller works with the updated physics values!
            profiler.StartProfiling("Physics Integrate", Color.LightGreen);
            // Physics is skipped on zero-length frames and during the countdown, so cars cannot
            // move before the start.
            if (elapsedTimeInSecs > 0.0f && RaceState != RaceState.Countdown)
            {
                physicsSystem.Integrate(elapsedTimeInSecs);
            }
            profiler.EndProfiling("Physics Integrate");

            // Gets the raw game time, not the scaled delta.
            debugInfoManager.Update(gameTime);
        }

        public virtual void Render(float elapsedTimeInSecs, RenderTarget2D finalRenderTarget)
        {
            Profiler profiler = Profiler.Instance;

            profiler.StartProfiling("Scene Visibility", Color.LightBlue);

            // One pass per rendered view builds that view's visible meshes and skid mark
            // visibility from its own camera.
            for (int i = 0; i < sceneVisibility.Length; ++i)
            {
                Shared.Graphics.BaseCamera camera = camerasManager.GetPlayerCamera(i);

                sceneVisibility[i].GenerateRenderStructForFrame(camera, track, playerManager, false);
                
                skidMarksManager.UpdateVisibility(camera, i);
            }

            profiler.EndProfiling("Scene Visibility");

            // Shadow casters are gathered from the light's point of view
            profiler.StartProfiling("Shadow map visibility", Color.LightBlue);
            // The final argument differs from the per-view calls above, which always pass false.
            bool anyHumanPlayer = playerManager.PlayerInputManager.NumHumanPlayers > 0;
            shadowMapVisibility.GenerateRenderStructForFrame(light.LightCamera, track, playerManager, anyHumanPlayer);
            profiler.EndProfiling("Shadow map visibility");

            profiler.StartProfiling("RenderGame", Color.LightBlue);
            RenderGame(shadowMapVisibility, finalRenderTarget);
            profiler.EndProfiling("RenderGame");

            profiler.StartProfiling("HUD Render", Color.LightBlue);
            raceHud.Render();
            profiler.EndProfiling("HUD Render");
        }

        private void RenderGame(SceneVisibility shadowMapVisibility, RenderTarget2D finalRenderTarget)
        {
            if (playerInputManager.NumHumanPlayers <= 1)
            {
                // With zero or one human only the first visibility set is used, which is why
                // LoadContent always creates at least one.
                renderer.Render(finalRenderTarget, camerasManager.CurrentCamera, sceneVisibility[0].VisibleMeshes, shadowMapVisibility.VisibleMeshes);
            }
            else
            {
                // In split screen the renderer gets only the cameras; per-view visible meshes
                // reach it through the RenderScene callback, which indexes sceneVisibility by
                // human player.
                List<BaseCamera> cameras = new List<BaseCamera>();

                for (int i = 0; i < playerInputManager.NumHumanPlayers; ++i)
                {
                    cameras.Add(camerasManager.GetPlayerCamera(i));
                }

                renderer.RenderMultiScreen(finalRenderTarget, cameras, shadowMapVisibility.VisibleMeshes);
            }
        }

        /// <summary>
        /// Every debug draw below goes through the setup's drawer, which is started with the
        /// current camera.
        /// </summary>
        public virtual void DebugRender(float elapsedTimeInSecs)
        {
            Profiler profiler = Profiler.Instance;
            profiler.StartProfiling("Debug Rendering", Color.LightBlue);
            setupInfo.Drawer.Begin(camerasManager.CurrentCamera);

            debugInfoManager.Render();

            respotManager.DebugRender(setupInfo.Drawer);

            camerasManager.DebugRender();

            track.DebugRender();
            
            playerManager.DebugRender();

            raceScriptPlayer.DebugRender();

            RenderPostProcessPartialImage();

            aiManager.DebugRender();

            if (ShowProfiler)
            {
                // Shows the metrics collected for the previous frame.
                profilerRender.Parameters.Metrics = ProfilerMetrics.LastFrame;
                profilerRender.Render(setupInfo.Drawer);
            }
            
            Profiler.Instance.EndProfiling("Debug Rendering");
        }

        private void ChangeEffectToModels()
        {
            // The track and the vehicles get different renderer effects, and the finish line and
            // skid marks get the alpha effect.
            ModelRenderHelper.ChangeEffectUsedByModel(track.TrackModel, renderer.RenderEffect);
            track.FinishLine.SetEffect(renderer.RenderAlphaEffect);

            for (int i = 0; i < playerManager.NumberOfPlayers; ++i)
            {
                Player player = playerManager.GetPlayer(i);

                ModelRenderHelper.ChangeEffectUsedByModel(player.Model, renderer.VehiclesEffect);
            }

            // We changed the effects used and discarded the baked transforms... rebake!
            track.BakeAndCopyBoneTransforms();

            
            // We change to an effect to support alpha in per pixel basis in the future
            skidMarksManager.Effect = renderer.RenderAlphaEffect;
        }

        /// <summary>
        /// Gives each mesh a colour that identifies it in the colour-id render target. Track meshes
        /// number from 1 and pack 5 bits per channel as multiples of 8, e.g. mesh 1 gives (8, 0, 0)
        /// and mesh 33 gives red 33 % 32 * 8 = 8, green 1 * 8 = 8, so (8, 8, 0).
        /// </summary>
        private void AssignColorIdsToMeshes()
        {
            int meshCounter = 0;
            foreach (ModelMesh mesh in track.TrackModel.Meshes)
            {
                ++meshCounter;

                // This will make different colors per mesh allowing us to make a selection later on
                int remainingId = meshCounter;
                // remainingId % 32 is at most 31, so the channel is at most 248 and fits in a
                // byte.
                byte red = (byte)(remainingId % 32 * 8);
                remainingId /= 32;
                byte green = (byte)(remainingId % 32 * 8);
                remainingId /= 32;
                byte blue = (byte)(remainingId % 32 * 8);

                Color meshColor = new Color(red, green, blue);

                mesh.Effects[0].Parameters["MeshColorId"].SetValue(meshColor.ToVector4());
            }

            // Vehicle numbering restarts at 1 across all players together, so a vehicle mesh never
            // shares an id with another vehicle mesh for counts 1 to 1023.
            meshCounter = 0;
            for (int playerCounter = 0; playerCounter < playerManager.NumberOfPlayers; ++playerCounter)
            {
                Player player = playerManager.GetPlayer(playerCounter);
                Model model = player.Model;

                foreach (ModelMesh mesh in model.Meshes)
                {
                    ++meshCounter;

                    // This will make different colors per mesh allowing us to make a selection later on
                    int remainingId = meshCounter;
                    byte red = (byte)(remainingId % 32 * 8);
                    remainingId /= 32;
                    byte green = (byte)(remainingId % 32 * 8);
                    // Track blue values are multiples of 8 up to 248, so a blue of 255 keeps every
                    // vehicle colour distinct from every track colour.
                    byte blue = 255;

                    Color meshColor = new Color(red, green, blue);

                    mesh.Effects[0].Parameters["MeshColorId"].SetValue(meshColor.ToVector4());
                }
            }
        }

        /// <summary>
        /// Logs one event for each player whose respot output asks for a respot this frame, with
        /// the race time, the position before the respot and the target position.
        /// </summary>
        private void CheckForRespotMetrics()
        {
            int numberOfPlayers = setupInfo.NumberOfPlayers;

            for (int playerId = 0; playerId < numberOfPlayers; ++playerId)
            {
                if (respotManager.Output.playerOutput[playerId].mustRespot)
                {
                    RespotLog respotLog = new RespotLog(playerId, playerManager.RaceTime,
                        respotManager.Input.playerInput[playerId].pos, 
                        respotManager.Output.playerOutput[playerId].respotPos.Translation);

                    MetricsManager.Instance.AddEventLog(respotLog);
                }
            }
        }

        // Delegates assigned to the renderer

        private static List<PairParameterName> defaultListParameters = new List<PairParameterName>();

        /// <summary>
        /// Called back by the renderer once per human view with that view's index, which selects
        /// both the camera and the visibility set.
        /// </summary>
        public void RenderScene(string techniqueName, List<PairParameterName> parameters, int humanPlayerIndex)
        {
            // Use this default empty list so we don't have to check for null everytime I want to use a parameter
            if (parameters == null)
            {
                // Substitutes a shared empty list, so the track and player renderers never receive
                // null.
                parameters = defaultListParameters;
            }

            BaseCamera camera = camerasManager.GetPlayerCamera(humanPlayerIndex);

            GraphicsDevice.Clear(Color.Black);

            Profiler profiler = Profiler.Instance;

            profiler.StartProfiling("Track Render", Color.Blue);
            track.Render(techniqueName, camera, sceneVisibility[humanPlayerIndex].TrackMeshesVisible, parameters);
            profiler.EndProfiling("Track Render");

            profiler.StartProfiling("Player Render", Color.Blue);
            playerManager.Render(techniqueName, camera, sceneVisibility[humanPlayerIndex].VehiclesVisible, parameters);
            profiler.EndProfiling("Player Render");
        }

        /// <summary>
        /// Draws blended geometry after the opaque pass, giving the finish line and skid marks the
        /// depth and screen textures from the renderer.
        /// </summary>
        public void RenderAlphaScene(string techniqueName, List<PairParameterName> parameters, int humanPlayerIndex, Texture2D depthTexture, Texture2D screenRenderTexture)
        {
            BaseCamera camera = camerasManager.GetPlayerCamera(humanPlayerIndex);

            // Here we do any rendering that involves alpha
            Profiler profiler = Profiler.Instance;

            profiler.StartProfiling("Finish Line Render", Color.Blue);
            track.RenderFinishLine(camera, techniqueName, depthTexture, screenRenderTexture);
            profiler.EndProfiling("Finish Line Render");

            profiler.StartProfiling("Skid Marks Render", Color.Blue);
            skidMarksManager.Render(techniqueName, camera, humanPlayerIndex, depthTexture, screenRenderTexture);
            profiler.EndProfiling("Skid Marks Render");
        }

        // Important: Only do this if you don't want live refreshing, which can be very useful while creating tracks
        public BoundingBox CalcSceneBoundingBox()
        {
            // Starts with an inverted box so the first mesh sets both corners; with no
            // triangle-mesh primitives the result stays inverted.
            Vector3 minPos = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            Vector3 maxPos = new Vector3(float.MinValue, float.MinValue, float.MinValue);

            for (int i = 0; i < track.CollisionObject.Collision.NumPrimitives; ++i)
            {
                // Only triangle-mesh primitives count; any other primitive type gives null here
                // and is skipped.
                JigLibX.Geometry.TriangleMesh mesh = track.CollisionObject.Collision.GetPrimitiveNewWorld(i) as JigLibX.Geometry.TriangleMesh;

                if (mesh != null)
                {
                    // Each mesh's octree box is merged into the running min and max per axis.
                    JigLibX.Geometry.AABox aaBox = mesh.Octree.BoundingBox;

                    minPos.X = Math.Min(minPos.X, aaBox.MinPos.X);
                    minPos.Y = Math.Min(minPos.Y, aaBox.MinPos.Y);
                    minPos.Z = Math.Min(minPos.Z, aaBox.MinPos.Z);
                    
                    maxPos.X = Math.Max(maxPos.X, aaBox.MaxPos.X);
                    maxPos.Y = Math.Max(maxPos.Y, aaBox.MaxPos.Y);
                    maxPos.Z = Math.Max(maxPos.Z, aaBox.MaxPos.Z);
                }
            }

            return new BoundingBox(minPos, maxPos);
        }

        /// <summary>
        /// Overlays one intermediate render texture chosen in the live settings; nothing is drawn
        /// when the option is off, set to None, or the chosen texture is null.
        /// </summary>
        private void RenderPostProcessPartialImage()
        {
            if (RenderSettings.RenderPartialPicture && RenderSettings.PartialPictureToRender != DebugRenderStates.None)
            {
                Texture2D textureToRender = null;

                switch (RenderSettings.PartialPictureToRender)
                {
                    case DebugRenderStates.Normals:
                        textureToRender = renderer.NormalDepthRenderTargetTexture;
                        break;
                    case DebugRenderStates.SceneBeforePostProcess:
                        textureToRender = renderer.ColorRenderTargetTexture;
                        break;
                    case DebugRenderStates.Edges:
                        textureToRender = renderer.EdgesRenderTargetTexture;
                        break;
                    case DebugRenderStates.ColorId:
                        textureToRender = renderer.ColorIdTargetTexture;
                        break;
                    case DebugRenderStates.Depth:
                        textureToRender = renderer.DepthRenderTargetTexture;
                        break;
                    case DebugRenderStates.Lighting:
                        textureToRender = renderer.LightingRenderTargetTexture;
                        break;
                    case DebugRenderStates.LightView:
                        textureToRender = light.LightViewTexture;
                        break;
                    case DebugRenderStates.LightViewBlurred:
                        textureToRender = light.LightViewBlurredTexture;
                        break;
                    case DebugRenderStates.ShadowMap:
                        textureToRender = light.ShadowMapTexture;
                        break;
                    case DebugRenderStates.ShadowMapBlurred:
                        textureToRender = light.ShadowMapBlurredTexture;
                        break;
                }

                if (textureToRender != null)
                {
                    // Only the alpha varies, so the picture keeps its colours and is blended at
                    // the configured transparency.
                    Color alphaColor = new Color(1.0f, 1.0f, 1.0f, renderSettings.PartialPictureAlpha);
                    renderer.SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
                    renderer.SpriteBatch.Draw(textureToRender, renderSettings.PartialPictureRect, alphaColor);
                    renderer.SpriteBatch.End();
                }
            }
        }

        /// <summary>
        /// Serves both as the live-editor callback and as the first-time setup call from
        /// SetUpGraphicsSettings; the changed object is not used.
        /// </summary>
        public void OnUpdateRenderSettings(object changedObject)
        {
            renderer.OnUpdateRenderSettings();

            // When the game is starting, the light may not be initialized yet and I don't need to handle it
            if (light != null)
            {
                // The track's ambient light is passed along with the new direction and colour so
                // the light effect parameters stay consistent.
                light.Direction = RenderSettings.LightDirection;
                light.Color = new Color(RenderSettings.LightColor);
                light.UpdateLightEffectParameters(track.TrackLighting.AmbientLight);
            }
        }

        private void SetUpGraphicsSettings()
        {
            OnUpdateRenderSettings(renderSettings); // call for the first time
        }

        protected virtual void InitLighting()
        {
            // The light is given the scene bounds from the track collision mesh, so the track must
            // be loaded first.
            BoundingBox calcBoundingBox = CalcSceneBoundingBox();

            light = new DirectionalLight(GraphicsDevice, contentManager, renderSettings.LightDirection, new Color(renderSettings.LightColor), calcBoundingBox, camerasManager.CurrentCamera, renderer);

            // Useful to do after all shaders were created
            SetInitialShaderParameters();
        }

        /// <summary>
        /// Copies each player's track point, pose, throttle and foot brake so the respot manager
        /// can decide this frame who must be reset.
        /// </summary>
        private void FillRespotManagerInput(float deltaTime)
        {
            RespotManagerInput input = respotManager.Input;

            input.deltaTime = deltaTime;

            for (int i = 0; i < playerManager.NumberOfPlayers; ++i)
            {
                Player player = playerManager.GetPlayer(i);
                PlayerInput.PlayerInput playerInput = playerInputManager.GetPlayerInput(i);

                input.playerInput[i].trackPos = player.TrackPoint;
                input.playerInput[i].pos = player.Position;
                input.playerInput[i].orientation = player.Orientation;
                input.playerInput[i].throttle = playerInput.Throttle;
                input.playerInput[i].brake = playerInput.FootBrake;
            }
        }

        private void FillPlayerManagerInput(float deltaTime)
        {
            PlayerManagerInput input = playerManager.Input;

            input.deltaTime = deltaTime;

            // Per player, the respot decision and the already updated controller input are handed
            // to the player manager.
            for (int i = 0; i < playerManager.NumberOfPlayers; ++i)
            {
                RespotPlayerOutput respotOutput = respotManager.Output.playerOutput[i];

                input.playerInput[i].mustRespot = respotOutput.mustRespot;
                input.playerInput[i].respotPos = respotOutput.respotPos;
                input.playerInput[i].playerInput = playerInputManager.GetPlayerInput(i);
            }
        }

        /// <summary>
        /// Controls are live only while the race runs or after a player has finished, only on
        /// non-zero frames, and only for players who have not themselves finished, e.g. every flag
        /// is false during the countdown.
        /// </summary>
        private void FillPlayerInputInput(float deltaTime)
        {
            int numberOfPlayers = playerManager.NumberOfPlayers;

            if (playerInputInput.Length != numberOfPlayers)
            {
                playerInputInput = new bool[numberOfPlayers];
            }

            for (int i = 0; i < numberOfPlayers; ++i)
            {
                playerInputInput[i] = (playerManager.RaceState == RaceState.Race ||
                    playerManager.RaceState == RaceState.PlayerFinished) && deltaTime > 0.0f && 
                    !playerManager.GetPlayer(i).RaceFinished;
            }
        }

        /// <summary>
        /// Each AI entry receives the player's pose, track point, car velocity and the skill value
        /// chosen by the race script.
        /// </summary>
        private void FillAIManagerInput(float deltaTime)
        {
            AIManagerInput aiInput = aiManagerInput;

            aiInput.deltaTime = deltaTime;

            // Uses the setup's player count, so the AI input arrays and playerManager.Players must
            // hold at least that many entries.
            for (int i = 0; i < setupInfo.NumberOfPlayers; ++i)
            {
                aiInput.playerInputs[i].position = playerManager.Players[i].Position;
                aiInput.playerInputs[i].orientation = playerManager.Players[i].Orientation;
                aiInput.playerInputs[i].posInTrack = playerManager.Players[i].TrackPoint;
                aiInput.playerInputs[i].velocity = playerManager.Players[i].Vehicle.Car.Velocity;
                aiInput.playerInputs[i].skill = raceScriptPlayer.GetPlayerSkill(i);
            }
        }

        /// <summary>
        /// The loop runs over the skid marks input entries and indexes Players by the same
        /// position, so that array must not be longer than the player list.
        /// </summary>
        private void FillSkidMarksManagerInput(float deltaTime)
        {
            SkidMarksManagerInput input = skidMarksManager.Input;

            input.deltaTime = deltaTime;

            for (int i = 0; i < input.playersInput.Length; ++i)
            {
                Player player = playerManager.Players[i];

                input.playersInput[i].orientation = player.Orientation;

                // Four wheels per car; a wheel's mark data is flagged valid only while it is on
                // the floor.
                for (int wheelIdx = 0; wheelIdx < 4; ++wheelIdx)
                {
                    input.playersInput[i].wheelsPos[wheelIdx] = player.Vehicle.Car.Wheels[wheelIdx].WorldPos;
                    input.playersInput[i].wheelsSliding[wheelIdx] = player.Vehicle.Car.Wheels[wheelIdx].IsSliding;
                    input.playersInput[i].wheelsValid[wheelIdx] = player.Vehicle.Car.Wheels[wheelIdx].OnFloor;
                }
            }
        }

        public void SaveRaceResultsToProfile()
        {
            // QuickRace events and runs without a profile save nothing. Season results are saved only
            // here.
            if (setupInfo.EventType == EventType.QuickRace || setupInfo.UserProfile == null)
            {
                return;
            }

            // Reached only for non-QuickRace events with a profile.
            resultsInfo.SeasonModeRace = true;

            // Quit reason and finishing position are written only when the race has really
            // finished; otherwise the values already in resultsInfo are kept, such as those set by
            // ForceFinishRace.
            if (playerManager.RaceState == RaceState.RaceFinished)
            {
                resultsInfo.QuitReason = EQuitRaceReason.RaceFinished;
                // Player 0 is the player whose position is recorded.
                resultsInfo.PlayerFinishingPos = playerManager.Players[0].LeaderboardPosition;
            }

            setupInfo.UserProfile.SeasonModeInfo.UpdateInfoWithResults(setupInfo.EventType, resultsInfo);

            Log.WriteLine("Writing new profile to disk");

            // The profile is written right after the season info is updated with these results.
            setupInfo.UserProfile.SaveProfile();

            Log.WriteLine("Finished writing successfully!");
        }

        /// <summary>
        /// Ends the race early with a given position for player 0: the results and the player's
        /// leaderboard entry are set first, then the normal back-to-menu path saves them.
        /// </summary>
        public void ForceFinishRace(int player0LeaderboardPos)
        {
            resultsInfo.QuitReason = EQuitRaceReason.RaceFinished;
            resultsInfo.SeasonModeRace = (setupInfo.EventType != EventType.QuickRace);
            resultsInfo.PlayerFinishingPos = player0LeaderboardPos;

            playerManager.GetPlayer(0).SetPlayerLeaderboardPosition(player0LeaderboardPos);

            OnGoBackToMenu();
        }

        /// <summary>
        /// Saves results and writes the metrics log before raising the event, so listeners see the
        /// saved profile.
        /// </summary>
        public void OnGoBackToMenu()
        {
            SaveRaceResultsToProfile();

            // Without a profile there is no container, and WriteLogToFile then writes nothing.
            MetricsManager.Instance.WriteLogToFile(setupInfo.UserProfile != null ? setupInfo.UserProfile.StorageContainer : null);

            if (GoBackToMenuEvent != null)
            {
                GoBackToMenuEvent();
            }
        }

        /// <summary>
        /// Writes the metrics log but does not save results to the profile, unlike OnGoBackToMenu.
        /// </summary>
        public void OnRestartRace()
        {
            MetricsManager.Instance.WriteLogToFile(setupInfo.UserProfile != null ? setupInfo.UserProfile.StorageContainer : null);

            if (RestartRaceEvent != null)
            {
                RestartRaceEvent();
            }
        }
    }
}
