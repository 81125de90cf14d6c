/*
 * Manages three switchable cameras held in one array indexed by MiniRaceCameraType: a per-player
 * follow camera, a fixed orthographic top-down track view, and a mouse-driven orbit camera around
 * player 0. The constructor builds the track and orbit cameras and subscribes to mouse updates.
 * LoadContent must run before Update, DebugRender or GetPlayerCamera, because it loads the camera
 * config, builds one camera per human player and puts the first into the game slot. Each Update
 * advances every player camera and moves the orbit camera's focus to player 0's position plus a
 * mouse-panned offset. Release unsubscribes and drops the array, so nothing may be used after it.
 */
#region Using Statements...
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Shared.Graphics;
using Shared.Input;
using PlayerLogic;
using Shared.Utils;
using Shared.LiveParamsEditor;
using BoundingFrustum = Microsoft.Xna.Framework.BoundingFrustum;

#endregion

namespace MiniRaceGame
{
    /// <summary>
    /// The numeric values double as indices into cameraTypes, and SelectNextCamera cycles only up
    /// to CarCamera, so a value added after CarCamera is never reached by cycling.
    /// </summary>
    public enum MiniRaceCameraType
    {
        GameCamera = 0,
        TrackCamera = 1,
        CarCamera = 2,
    }

    public class CamerasManager
    {
        #region Consts and Vars...
        /// <summary>
        /// Sizes cameraTypes and matches the three enum values 0 to 2.
        /// </summary>
        public const int NumCameras = 3;

        MiniRace race = null;

        PlayerCameraConfig playerCameraConfig = null;
        /// <summary>
        /// Slots 1 and 2 are filled in the constructor and slot 0 only in LoadContent, so before
        /// LoadContent the game slot holds null.
        /// </summary>
        BaseCamera[] cameraTypes;
        /// <summary>
        /// One camera per human player in HumanPlayerIndexes order, or a single camera on player 0
        /// when no human plays.
        /// </summary>
        BaseCamera[] playerCameras = null;
        /// <summary>
        /// Accumulated by middle-button drags and added to player 0's position to give the orbit
        /// camera's focus.
        /// </summary>
        Vector3 debugCameraOffset = Vector3.Zero;
       
        #endregion

        #region Properties...
        public BaseCamera CurrentCamera
        {
            // Returns null when the game camera is selected before LoadContent has run.
            get { return cameraTypes[(int)CurrentCameraType]; }
        }

        public PlayerCamera GameCamera
        {
            get { return (PlayerCamera)cameraTypes[(int)MiniRaceCameraType.GameCamera]; }
            private set { cameraTypes[(int)MiniRaceCameraType.GameCamera] = value; }
        }

        public OrthographicCamera TrackCamera
        {
            get { return (OrthographicCamera)cameraTypes[(int)MiniRaceCameraType.TrackCamera]; }
            private set { cameraTypes[(int)MiniRaceCameraType.TrackCamera] = value; }
        }

        public OrbitModelCamera DebugCarCamera
        {
            get { return (OrbitModelCamera)cameraTypes[(int)MiniRaceCameraType.CarCamera]; }
            private set { cameraTypes[(int)MiniRaceCameraType.CarCamera] = value; }
        }

        /// <summary>
        /// SelectNextCamera is the only shown writer after construction.
        /// </summary>
        public MiniRaceCameraType CurrentCameraType { get; internal set; }

        /// <summary>
        /// DebugRender draws the frustum only while this is true; the constructor starts it false.
        /// </summary>
        public bool RenderPlayerCameraFrustum { get; set; }

        #endregion
        
        #region Initialize...
        /// <summary>
        /// Dereferences race.PlayerManager, player 0 and race.SetupInfo.InputManager, so all must
        /// exist when the manager is built.
        /// </summary>
        public CamerasManager(MiniRace race)
        {
            this.race = race;

            this.CurrentCameraType = MiniRaceCameraType.GameCamera;

            cameraTypes=new BaseCamera[NumCameras];

            //
            // Run track camera
            //
            OrthographicCamera trackCamera = new OrthographicCamera();
            // With Up along +Z and Direction along -Y, the orthographic camera looks straight down
            // the Y axis, with world +Z toward the top of the view.
            trackCamera.Up = Vector3.UnitZ;
            trackCamera.Direction = -Vector3.UnitY;
            trackCamera.SetCamera(Vector3.Zero, 256f, 192f);
            TrackCamera = trackCamera;

            //
            // Debug First Car camera
            //
            Player player0 = race.PlayerManager.GetPlayer(0);
            // Initially focused on player 0's current position; Update re-aims it every frame so
            // it keeps following that car.
            DebugCarCamera = new OrbitModelCamera(10, 0, 0, player0.Position);
            debugCameraOffset = Vector3.Zero;

            //
            // Register mouse activity
            //
            this.race.SetupInfo.InputManager.MouseUpdateEvent += OnMouseUpdate;

            RenderPlayerCameraFrustum = false;
        }

        /// <summary>
        /// Falls back to a default-constructed config when GenericIO.Load gives back null, so the
        /// player cameras are never built with a null config. The game slot then takes
        /// playerCameras[0], the first human player's camera, or player 0's camera in a CPU-only
        /// race.
        /// </summary>
        public void LoadContent()
        {
            // Load params
            playerCameraConfig = GenericIO<PlayerCameraConfig>.Load("Content/PlayerCameraConfig.xml");
            if (playerCameraConfig == null)
            {
                playerCameraConfig = new PlayerCameraConfig();
            }

            RegisterTweakParams();
            SetUpPlayerCameras();

            GameCamera = playerCameras[0] as PlayerCamera;
        }

        /// <summary>
        /// Requires LoadContent to have run, since GameCamera is null before it.
        /// </summary>
        public void Release()
        {
            GameCamera.Release();
            cameraTypes = null;

            // Must stay before playerCameraConfig is cleared, because unregistering looks the
            // object up by reference.
            UnregisterTweakParams();

            playerCameraConfig = null;

            this.race.SetupInfo.InputManager.MouseUpdateEvent -= OnMouseUpdate;
        }
        #endregion

        #region Live Param Editor Support...
        public void RegisterTweakParams()
        {
            LiveEditorInGameManager.Instance.RegisterObject("Player Camera Config", playerCameraConfig,
                OnPlayerCameraConfigChanged);
        }

        public void UnregisterTweakParams()
        {
            // Unregisters by reference, so it must receive the same instance passed to
            // RegisterObject.
            LiveEditorInGameManager.Instance.UnregisterObject(playerCameraConfig);
        }
        #endregion

        #region Update and Render...
        /// <summary>
        /// Requires LoadContent, since playerCameras is null until then; every player camera is
        /// updated, not only the one currently selected.
        /// </summary>
        public void Update(float dt)
        {
            int numPlayerCams= playerCameras.Length;
            for (int p = 0; p < numPlayerCams; ++p)
            {
                // Each entry is built as a PlayerCamera in SetUpPlayerCameras, so the cast does
                // not yield null.
                PlayerCamera playerCamera = playerCameras[p] as PlayerCamera;
                playerCamera.Update(dt);
            }

            // Update the debug car camera.
            OrbitModelCamera modelCamera = DebugCarCamera;
            modelCamera.Focus = race.PlayerManager.GetPlayer(0).Position + debugCameraOffset;

        }

        /// <summary>
        /// Draws the faces of the first player camera's view frustum as translucent white quads,
        /// for seeing its near and far planes.
        /// </summary>
        public void DebugRender()
        {
            // Debug the near plane of the player camera
            if (RenderPlayerCameraFrustum == true)
            {
                DrawHelper shapesDrawer = race.SetupInfo.Drawer;
                BaseCamera camera = playerCameras[0];

                // XNA returns eight corners: 0 to 3 on the near plane and 4 to 7 on the far plane,
                // each in top-left, top-right, bottom-right, bottom-left order.
                BoundingFrustum frustum = new BoundingFrustum(camera.ViewProjMatrix);
                Vector3[] corners = frustum.GetCorners();
                // The six quads cover near (0-3), far (4-7), left (0,3,4,7), right (1,2,5,6), top
                // (0,1,4,5) and bottom (2,3,6,7) faces at 75% alpha.
                shapesDrawer.Fill3DQuad(corners[0], corners[1], corners[3], corners[2], 
                    new Color(1f, 1f, 1f, 0.75f));
                shapesDrawer.Fill3DQuad(corners[4], corners[5], corners[7], corners[6],
                    new Color(1f, 1f, 1f, 0.75f));
                shapesDrawer.Fill3DQuad(corners[0], corners[3], corners[4], corners[7],
                    new Color(1f, 1f, 1f, 0.75f));
                shapesDrawer.Fill3DQuad(corners[1], corners[2], corners[5], corners[6],
                    new Color(1f, 1f, 1f, 0.75f));
                shapesDrawer.Fill3DQuad(corners[0], corners[1], corners[4], corners[5],
                    new Color(1f, 1f, 1f, 0.75f));
                shapesDrawer.Fill3DQuad(corners[2], corners[3], corners[6], corners[7],
                    new Color(1f, 1f, 1f, 0.75f));
            }
        }

        #endregion
        
        #region Camera Change...
        public void SelectNextCamera()
        {
            int cameraIndex = (int)this.CurrentCameraType;
            // CarCamera + 1 is 3, so the index wraps: CarCamera (2) gives (2 + 1) % 3 = 0,
            // GameCamera.
            cameraIndex = (cameraIndex + 1) % (int)(MiniRaceCameraType.CarCamera + 1);
            this.CurrentCameraType = (MiniRaceCameraType)(cameraIndex);
        }

        /// <summary>
        /// An index at or beyond the camera count falls back to the first camera; the index must
        /// not be negative.
        /// </summary>
        public BaseCamera GetPlayerCamera(int humanPlayerIndex)
        {
            if (humanPlayerIndex < playerCameras.Length)
            {
                return playerCameras[humanPlayerIndex];
            }
            else
            {
                return playerCameras[0];
            }
        }
        #endregion

        #region Aux methods...
        /// <summary>
        /// The base ratio is 16/9, about 1.778. Two humans halve it to about 0.889; more than two
        /// scale each camera's ratio by 0.7 after construction, about 1.244; one human keeps 1.778.
        /// </summary>
        private void SetUpPlayerCameras()
        {
            float screenAspectRatio = 16.0f / 9.0f;
            int numHumanPlayers = race.PlayerInputManager.NumHumanPlayers;
            if (numHumanPlayers == 0)
            {
                // Just one camera for a cpu play game
                this.playerCameras = new BaseCamera[1];
                this.playerCameras[0] = new PlayerCamera(race.PlayerManager.GetPlayer(0), playerCameraConfig, screenAspectRatio);
                return;
            }

            this.playerCameras = new BaseCamera[numHumanPlayers];

            // Maps human slot h to a player index p, so camera h follows player p; it needs at
            // least numHumanPlayers entries.
            List<int> playersIndex = race.PlayerInputManager.HumanPlayerIndexes;

            if (numHumanPlayers == 2)
            {
                screenAspectRatio = screenAspectRatio * 0.5f;
            }

            for (int h = 0; h < numHumanPlayers; ++h)
            {
                int p = playersIndex[h];
                PlayerCamera playerCamera = new PlayerCamera(race.PlayerManager.GetPlayer(p), playerCameraConfig, screenAspectRatio);
                this.playerCameras[h] = playerCamera;

                if (numHumanPlayers > 2)
                {
                    playerCamera.AspectRatio = playerCamera.AspectRatio * 0.7f;
                }
            }
        }
        #endregion

        #region Event handling...
        /// <summary>
        /// Only one mode applies per event. Right-drag alone rotates at pi/100 radians per pixel,
        /// so 50 pixels gives pi/2. Left-drag alone scales Distance by 1% per pixel of vertical
        /// movement, so 10 pixels down multiplies it by 1.1. Middle-drag with neither other button
        /// pans the focus.
        /// </summary>
        public void OnMouseUpdate(object sender, MouseEventArgs args)
        {
            OrbitModelCamera modelCamera = DebugCarCamera;
            if ((args.leftButton == false) && (args.rightButton == true))
            {
                modelCamera.Yaw = modelCamera.Yaw + (float)(args.X - args.PreviousPos.X) * MathHelper.Pi / 100.0f;
                // A single 2pi step keeps yaw within about one turn of zero.
                if (modelCamera.Yaw > MathHelper.TwoPi)
                {
                    modelCamera.Yaw -= MathHelper.TwoPi;
                }
                else if (modelCamera.Yaw < -MathHelper.TwoPi)
                {
                    modelCamera.Yaw += MathHelper.TwoPi;
                }
                modelCamera.Pitch = modelCamera.Pitch + (float)(args.Y - args.PreviousPos.Y) * MathHelper.Pi / 100.0f;
                // Pitch is clamped to 0.9 of pi/2, about 81 degrees each way, stopping short of
                // looking straight up or down.
                if (modelCamera.Pitch > MathHelper.PiOver2 * 0.9f)
                {
                    modelCamera.Pitch = MathHelper.PiOver2 * 0.9f;
                }
                else if (modelCamera.Pitch < -MathHelper.PiOver2 * 0.9f)
                {
                    modelCamera.Pitch = -MathHelper.PiOver2 * 0.9f;
                }
            }
            else if ((args.leftButton == true) && (args.rightButton == false))
            {
                modelCamera.Distance *= 1.0f + 0.01f * (args.Y - args.PreviousPos.Y);
            }
            else if ((args.middleButton == true) && (args.leftButton == false) && (args.rightButton == false))
            {
                // Pans 0.1 units per pixel: horizontal movement goes to X and vertical to Z. The
                // focus is refreshed here so the move shows before the next Update.
                debugCameraOffset += new Vector3(0.1f * (args.X - args.PreviousPos.X), 0, 0.1f * (args.Y - args.PreviousPos.Y));
                modelCamera.Focus = race.PlayerManager.GetPlayer(0).Position + debugCameraOffset;
            }

        }


        #endregion

        #region Respond to config Changes...
        public void OnPlayerCameraConfigChanged(object changedObject)
        {
        }
        #endregion
    }
}
