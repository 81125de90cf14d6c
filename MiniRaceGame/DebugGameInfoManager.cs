/*
 * Provides in-game debug tools for the race game. It maps keyboard shortcuts and gamepad buttons
 * to toggles and actions on the game's subsystems, and draws a help list and a running frame rate.
 * The constructor builds the command table and subscribes to the InputManager events, and Release
 * must be called to unsubscribe while the game reference is still set. Update must run every frame
 * to fill the frame-duration ring buffer that Render averages. The help list follows the order of
 * the command table: the D-pad moves selectedRow through it, A or X runs the selected row's
 * callback, and Y with both shoulders held toggles the list.
 */
using System;
using System.Collections.Generic;
using Shared.Input;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Shared.Graphics;
using MiniRaceSetupInfo;
using RaceScriptTool;
using Shared.Utils;

namespace MiniRaceGame
{
    public class DebugGameInfoManager
    {
        /// <summary>
        /// Size of the ring buffer of recent frame durations, so the displayed frame rate is an
        /// average over the last ten Update calls.
        /// </summary>
        const int FRAME_RATE_ARRAY_SIZE = 10;
        /// <summary>
        /// Seconds a D-pad direction must stay held before the selection steps again, which gives
        /// auto-repeat while the direction is held down.
        /// </summary>
        const float LoopTimePressingUpOrDown = 0.25f;

        MiniRace game;
        /// <summary>
        /// This one instance is passed to every race script window and exposed by the
        /// RaceScriptInfo property, so what is edited there outlives each window.
        /// </summary>
        RaceScriptInfo raceScriptInfo = new RaceScriptInfo();
        /// <summary>
        /// Null whenever no race script window is open; it is reset from FormClosed, which keeps at
        /// most one window open at a time.
        /// </summary>
        RaceScriptForm raceScriptForm = null;

        bool showHelpScreen;
        bool showFrameRate;
        List<KeyDebugInfoCommand> keyDebugCommands = new List<KeyDebugInfoCommand>();
        /// <summary>
        /// TotalGameTime in seconds at the previous Update; it starts at 0, so the first measured
        /// frame time is the time since the game started.
        /// </summary>
        float lastRealTime = 0.0f;
        /// <summary>
        /// Every slot starts at 1.0 second, so the average stays high until ten updates have
        /// passed: after one 0.016 s frame it is (0.016 + 9) / 10 ≈ 0.90 s, shown as about 1.1 fps.
        /// </summary>
        float[] lastFrameDurations = new float[FRAME_RATE_ARRAY_SIZE];
        /// <summary>
        /// Index of the slot Update overwrites next; it wraps back to 0 after the last slot.
        /// </summary>
        int nextFramePosInArray = 0;
        /// <summary>
        /// -1 means no help row is selected, and A/X do nothing then; Y sets it to 0 when it opens
        /// the help with no selection.
        /// </summary>
        int selectedRow = -1;
        /// <summary>
        /// Seconds the D-pad direction has been held within the current repeat period; 0 means the
        /// next update may step the selection.
        /// </summary>
        float timePressingUp = 0.0f;
        float timePressingDown = 0.0f;

        public bool ShowHelpScreen
        {
            get { return showHelpScreen; }
            set { showHelpScreen = value; }
        }

        public bool ShowFrameRate
        {
            get { return showFrameRate; }
            set { showFrameRate = value; }
        }

        public RaceScriptInfo RaceScriptInfo
        {
            get { return raceScriptInfo; }
        }

        // CONSTRUCTOR

        public DebugGameInfoManager(MiniRace game)
        {
            // Must be assigned before RegisterCallbacks, which reads the input manager through
            // game.SetupInfo.
            this.game = game;
            RegisterCallbacks();

            // The order of these entries is the order of the help list and the index that
            // selectedRow and the gamepad use. Entries with the same key, such as Ctrl+F and
            // Ctrl+Shift+F, differ only in their modifier flags.
            keyDebugCommands.Add(new KeyDebugInfoCommand { Key = Keys.F1, Alt = false, Control = false, Shift = false, Callback = OnShowHideHelpScreen, Description = "Shows the help screen" });

            keyDebugCommands.Add(new KeyDebugInfoCommand { Key = Keys.A, Alt = false, Control = true, Shift = false, Callback = OnDebugRenderAI, Description = "Render AI Debug Info" });
            keyDebugCommands.Add(new KeyDebugInfoCommand { Key = Keys.C, Alt = false, Control = true, Shift = false, Callback = OnShowHideRenderPlayerLogicInfo, Description = "Render players logic info" });
            keyDebugCommands.Add(new KeyDebugInfoCommand { Key = Keys.F, Alt = false, Control = true, Shift = false, Callback = OnShowHideFrameRate, Description = "Show frame rate" });
            keyDebugCommands.Add(new KeyDebugInfoCommand { Key = Keys.F, Alt = false, Control = true, Shift = true, Callback = OnRenderCameraFrustum, Description = "Render Main Camera Frustum" });
            keyDebugCommands.Add(new KeyDebugInfoCommand { Key = Keys.G, Alt = false, Control = true, Shift = false, Callback = OnChangeCamera, Description = "Select the next camera (including debug ones)" });
            keyDebugCommands.Add(new KeyDebugInfoCommand { Key = Keys.I, Alt = false, Control = true, Shift = false, Callback = OnForcePlayer0AI, Description = "Switch player 0 to AI control" });
            keyDebugCommands.Add(new KeyDebugInfoCommand { Key = Keys.L, Alt = false, Control = true, Shift = false, Callback = OnOpenLiveEditor, Description = "Show the Parameters Live Editor" });
            keyDebugCommands.Add(new KeyDebugInfoCommand { Key = Keys.L, Alt = false, Control = true, Shift = true, Callback = OnIncreasePlayersLapCount, Description = "Increase player's lap count" });
            keyDebugCommands.Add(new KeyDebugInfoCommand { Key = Keys.M, Alt = false, Control = true, Shift = false, Callback = OnRenderNumMeshesInfo, Description = "Show information on the number of meshes rendered" });
            keyDebugCommands.Add(new KeyDebugInfoCommand { Key = Keys.M, Alt = false, Control = true, Shift = true, Callback = OnRenderTrackMeshesBSpheres, Description = "Render the bounding spheres of the meshes rendered" });
            keyDebugCommands.Add(new KeyDebugInfoCommand { Key = Keys.P, Alt = false, Control = true, Shift = false, Callback = OnShowHideCollisionMesh, Description = "Render collision skin" });
            keyDebugCommands.Add(new KeyDebugInfoCommand { Key = Keys.P, Alt = false, Control = true, Shift = true, Callback = OnShowHideProfiler, Description = "Show/Hide Profiler" });
            keyDebugCommands.Add(new KeyDebugInfoCommand { Key = Keys.R, Alt = false, Control = true, Shift = false, Callback = OnShowHideRespotDebugInfo, Description = "Show/Hide Respot Debug info" });
            keyDebugCommands.Add(new KeyDebugInfoCommand { Key = Keys.S, Alt = false, Control = true, Shift = false, Callback = OnShowHideRaceStateInfo, Description = "Show/Hide Race State info" });
            keyDebugCommands.Add(new KeyDebugInfoCommand { Key = Keys.S, Alt = false, Control = true, Shift = true, Callback = OnShowHideRaceScriptDebugRender, Description = "Render Race Script debug info" });
            keyDebugCommands.Add(new KeyDebugInfoCommand { Key = Keys.T, Alt = false, Control = true, Shift = false, Callback = OnShowHideRenderLogicTrack, Description = "Render track logic info" });
            keyDebugCommands.Add(new KeyDebugInfoCommand { Key = Keys.T, Alt = false, Control = true, Shift = true, Callback = OnShowHideTelemetryHUD, Description = "Show the Telemetry HUD (for the player's car)" });
            keyDebugCommands.Add(new KeyDebugInfoCommand { Key = Keys.V, Alt = false, Control = true, Shift = true, Callback = OnShowHideVehicles, Description = "Show/Hide the vehicles" });
            keyDebugCommands.Add(new KeyDebugInfoCommand { Key = Keys.W, Alt = false, Control = true, Shift = true, Callback = OnOpenRaceScriptDialog, Description = "Open Race Script tool" });
            keyDebugCommands.Add(new KeyDebugInfoCommand { Key = Keys.W, Alt = true, Control = true, Shift = true, Callback = OnChangeFocusWheelInTelemetry, Description = "Change the graphs' wheel in telemetry HUD" });
            keyDebugCommands.Add(new KeyDebugInfoCommand { Key = Keys.F10, Alt = false, Control = false, Shift = false, Callback = OnToggleDebugPause, Description = "Toggle Debug Pause On/Off" });
            // D1 to D8 call ForceFinishRace with the zero-based places 0 to 7.
            keyDebugCommands.Add(new KeyDebugInfoCommand { Key = Keys.D1, Alt = true, Control = true, Shift = true, Callback = OnFinishRaceFirst, Description = "Finish the race with player 0 in 1st place" });
            keyDebugCommands.Add(new KeyDebugInfoCommand { Key = Keys.D2, Alt = true, Control = true, Shift = true, Callback = OnFinishRaceSecond, Description = "Finish the race with player 0 in 2nd place" });
            keyDebugCommands.Add(new KeyDebugInfoCommand { Key = Keys.D3, Alt = true, Control = true, Shift = true, Callback = OnFinishRaceThird, Description = "Finish the race with player 0 in 3rd place" });
            keyDebugCommands.Add(new KeyDebugInfoCommand { Key = Keys.D4, Alt = true, Control = true, Shift = true, Callback = OnFinishRaceFourth, Description = "Finish the race with player 0 in 4th place" });
            keyDebugCommands.Add(new KeyDebugInfoCommand { Key = Keys.D5, Alt = true, Control = true, Shift = true, Callback = OnFinishRaceFifth, Description = "Finish the race with player 0 in 5th place" });
            keyDebugCommands.Add(new KeyDebugInfoCommand { Key = Keys.D6, Alt = true, Control = true, Shift = true, Callback = OnFinishRaceSixth, Description = "Finish the race with player 0 in 6th place" });
            keyDebugCommands.Add(new KeyDebugInfoCommand { Key = Keys.D7, Alt = true, Control = true, Shift = true, Callback = OnFinishRaceSeventh, Description = "Finish the race with player 0 in 7th place" });
            keyDebugCommands.Add(new KeyDebugInfoCommand { Key = Keys.D8, Alt = true, Control = true, Shift = true, Callback = OnFinishRaceEighth, Description = "Finish the race with player 0 in 8th place" });

            // Initialize the frame rate array
            for (int i = 0; i < FRAME_RATE_ARRAY_SIZE; i++)
            lastFrameDurations[i] = 1.0f;
        }

        /// <summary>
        /// Unsubscribes before clearing game, since UnregisterCallbacks reads the input manager
        /// through it. After this call, any handler or toggle that uses game would fail.
        /// </summary>
        public void Release()
        {
            UnregisterCallbacks();
            keyDebugCommands.Clear();
            game = null;
        }

        protected void RegisterCallbacks()
        {
            InputManager inputManager = game.SetupInfo.InputManager;

            // Each handler is attached once per instance, so building a second manager without
            // releasing the first makes both react to the same input.
            inputManager.KeyReleasedEvent += new OnKeyEvent(OnKeyReleasedEvent);
            inputManager.GamePadUpdateEvent += new OnGamePadEvent(OnGamePadUpdate);
            inputManager.AGamePadButtonReleasedEvent += new OnGamePadEvent(OnGamePadAButtonReleased);
            inputManager.BGamePadButtonReleasedEvent += new OnGamePadEvent(OnGamePadBButtonReleased);
            inputManager.XGamePadButtonReleasedEvent += new OnGamePadEvent(OnGamePadXButtonReleased);
            inputManager.YGamePadButtonReleasedEvent += new OnGamePadEvent(OnGamePadYButtonReleased);
        }

        protected void UnregisterCallbacks()
        {
            InputManager inputManager = game.SetupInfo.InputManager;

            // Removing with a new delegate instance works because delegates compare equal when
            // they have the same target and method.
            inputManager.KeyReleasedEvent -= new OnKeyEvent(OnKeyReleasedEvent);
            inputManager.GamePadUpdateEvent -= new OnGamePadEvent(OnGamePadUpdate);
            inputManager.AGamePadButtonReleasedEvent -= new OnGamePadEvent(OnGamePadAButtonReleased);
            inputManager.BGamePadButtonReleasedEvent -= new OnGamePadEvent(OnGamePadBButtonReleased);
            inputManager.XGamePadButtonReleasedEvent -= new OnGamePadEvent(OnGamePadXButtonReleased);
            inputManager.YGamePadButtonReleasedEvent -= new OnGamePadEvent(OnGamePadYButtonReleased);
        }

        public void Update(GameTime gameTime)
        {
            float realTimeNow = (float)gameTime.TotalGameTime.TotalSeconds;

            // The frame time is the difference between consecutive total game times, not a
            // per-frame elapsed value.
            float frameTime = realTimeNow - lastRealTime;
            lastFrameDurations[nextFramePosInArray] = frameTime;
            // Ring index wrap: after slot 9 the next write goes to slot 0, overwriting the oldest
            // duration.
            nextFramePosInArray = (nextFramePosInArray + 1) % FRAME_RATE_ARRAY_SIZE;

            lastRealTime = realTimeNow;
        }

        public void Render()
        {
            DrawHelper drawer = game.SetupInfo.Drawer;
            if (ShowHelpScreen)
                ShowHelpOnScreen(drawer);

            if (ShowFrameRate)
                ShowFrameRateOnScreen(drawer);
        }

        private void ShowHelpOnScreen(DrawHelper drawer)
        {
            // Draws one text line per command in table order and highlights the row whose index
            // equals selectedRow.
            for (int i = 0; i < keyDebugCommands.Count; i++)
            {
                Color rowColor = Color.White;
                if (i == selectedRow)
                    rowColor = Color.Yellow;

                drawer.DrawTextLine(keyDebugCommands[i].DescriptorString(), rowColor);
            }
        }

        private void ShowFrameRateOnScreen(DrawHelper drawer)
        {
            float frameTimeAverage = 0.0f;
            foreach (float currentFrameTime in lastFrameDurations)
            {
                frameTimeAverage += currentFrameTime;
            }
            // The sum is always divided by the full buffer size, which is why the initial 1.0
            // values weigh on the average until they are overwritten.
            frameTimeAverage /= FRAME_RATE_ARRAY_SIZE;

            // Example: ten slots of 0.02 s average to 0.02 s, giving 1 / 0.02 = 50 frames per
            // second.
            float currentFrameRate = 1.0f / frameTimeAverage;

            drawer.DrawTextLine("Frame rate = " + (currentFrameRate));
        }

        public void OnGamePadUpdate(object sender, GamePadEventArgs args)
        {
            if (args.DPadDown)
            {
                // The selection steps only while the timer is zero, that is, on the first update
                // of a press and each time the timer wraps. With 0.1 s updates it steps at 0, the
                // timer reaches 0.1, 0.2, then 0.3 and is reset, so it steps again on the fourth
                // update, every 0.3 s.
                if (timePressingDown == 0.0f)
                {
                    // From -1 the first press selects row 0; the modulo wraps from the last row
                    // back to the first.
                    selectedRow = (selectedRow + 1) % keyDebugCommands.Count;
                }

                timePressingDown += args.timeElapsed;
                if (timePressingDown >= LoopTimePressingUpOrDown)
                    timePressingDown = 0.0f;
            }
            else
            {
                // Releasing the direction clears the timer, so the next press steps immediately.
                timePressingDown = 0.0f;
            }

            if (args.DPadUp)
            {
                if (timePressingUp == 0.0f)
                {
                    // From -1 this gives -2 and from row 0 it gives -1, and both wrap to the last
                    // row.
                    selectedRow--;
                    if (selectedRow < 0)
                        selectedRow = keyDebugCommands.Count - 1;
                }

                timePressingUp += args.timeElapsed;
                if (timePressingUp >= LoopTimePressingUpOrDown)
                    timePressingUp = 0.0f;
            }
            else
            {
                timePressingUp = 0.0f;
            }

            if ((game.ShowProfiler) &&
                (game.ProfilerRender != null))
            {
                // When the profiler is shown, the right stick moves its overlay by 0.01 per update
                // times the stick deflection. The step is not scaled by elapsed time, so the speed
                // follows the update rate.
                Vector2 offsetChange = 0.01f * args.rightThumbStick;

                game.ProfilerRender.Parameters.XOffset += offsetChange.X;
                game.ProfilerRender.Parameters.YOffset += offsetChange.Y;
            }
        }

        public void OnGamePadAButtonReleased(object sender, GamePadEventArgs args)
        {
            // Runs the highlighted command only while the help list is visible and a row is
            // selected.
            if (showHelpScreen && selectedRow >= 0)
            {
                keyDebugCommands[selectedRow].Callback();
            }
        }

        /// <summary>
        /// B is subscribed but does nothing.
        /// </summary>
        public void OnGamePadBButtonReleased(object sender, GamePadEventArgs args)
        {
        }

        public void OnGamePadXButtonReleased(object sender, GamePadEventArgs args)
        {
            if (showHelpScreen && selectedRow >= 0)
            {
                keyDebugCommands[selectedRow].Callback();
            }
        }

        public void OnGamePadYButtonReleased(object sender, GamePadEventArgs args)
        {
            // Y toggles the help only while both shoulders are held. When this opens the list with
            // no selection, row 0 is selected so A or X can act at once. The selection is kept
            // when the list closes.
            if ((args.leftShoulder) && (args.rightShoulder))
            {
                OnShowHideHelpScreen();
                if ((showHelpScreen) && (selectedRow < 0))
                {
                    selectedRow = 0;
                }
            }
        }

        public void OnKeyReleasedEvent(object sender, KeyEventArgs args)
        {
            // Every command gets every key release and decides for itself through
            // CheckAndTriggerCommand whether it matches.
            foreach (KeyDebugInfoCommand command in keyDebugCommands)
            {
                command.CheckAndTriggerCommand(args);
            }
        }

        /// <summary>
        /// Clearing the reference lets OnOpenRaceScriptDialog create a new window next time.
        /// </summary>
        public void OnRaceScriptFormExit(object sender, System.EventArgs args)
        {
            raceScriptForm = null;
        }
    
        public void OnShowHideHelpScreen()
        {
            showHelpScreen = !showHelpScreen;
        }

        public void OnShowHideCollisionMesh()
        {
            // One value is derived from the track flag and applied to the track and to all
            // players, which brings them back in step even if they differed.
            bool newVal = !game.Track.RenderPhysicsTrack;
            game.Track.RenderPhysicsTrack = newVal;

            for (int i = 0; i < game.PlayerManager.NumberOfPlayers; i++)
            {
                game.PlayerManager.GetPlayer(i).RenderPhysicsInfo = newVal;
            }
        }

        public void OnShowHideRenderPlayerLogicInfo()
        {
            // Player 0's current flag decides the new value for all players.
            bool newVal = !game.PlayerManager.GetPlayer(0).RenderLogicInfo;
            for (int i = 0; i < game.PlayerManager.NumberOfPlayers; i++)
            {
                game.PlayerManager.GetPlayer(i).RenderLogicInfo = newVal;
            }
        }

        public void OnShowHideRenderLogicTrack()
        {
            game.Track.RenderLogicTrack = !game.Track.RenderLogicTrack;
        }

        public void OnOpenRaceScriptDialog()
        {
            if (raceScriptForm == null)
            {
                // The form receives the shared raceScriptInfo, and the FormClosed subscription
                // resets raceScriptForm so the window can be opened again.
                raceScriptForm = new RaceScriptForm(raceScriptInfo);
                raceScriptForm.FormClosed += OnRaceScriptFormExit;
                // Show opens the window without blocking, so the game loop keeps running while the
                // tool is open.
                raceScriptForm.Show();
            }
        }

        public void OnShowHideRaceScriptDebugRender()
        {
            game.RaceScriptPlayer.DebugRenderEnabled = !(game.RaceScriptPlayer.DebugRenderEnabled);
        }

        public void OnChangeCamera()
        {
            game.CamerasManager.SelectNextCamera();
        }

        public void OnShowHideFrameRate()
        {
            ShowFrameRate = !ShowFrameRate;
        }

        public void OnOpenLiveEditor()
        {
            // Goes through the live editor's singleton and does not touch game state.
            Shared.LiveParamsEditor.LiveEditorInGameManager.Instance.ShowForm();
        }

        public void OnShowHideTelemetryHUD()
        {
            game.PlayerManager.ShowTelemetryHud = !game.PlayerManager.ShowTelemetryHud;
        }

        public void OnShowHideVehicles()
        {
            game.PlayerManager.ShowVehicles = !game.PlayerManager.ShowVehicles;
        }

        public void OnChangeFocusWheelInTelemetry()
        {
            // Cycles the wheel whose graphs are shown through 0 to 3; for example, index 3 goes
            // back to 0.
            game.PlayerManager.TelemetryHud.WheelGraphsIndex = (game.PlayerManager.TelemetryHud.WheelGraphsIndex + 1) % 4;
        }

        public void OnIncreasePlayersLapCount()
        {
            // Acts on player 0 only.
            game.PlayerManager.GetPlayer(0).IncreaseLapCount(true);
        }

        public void OnShowHideRaceStateInfo()
        {
            game.PlayerManager.ShowStateDebugInfo = !game.PlayerManager.ShowStateDebugInfo;
        }

        public void OnShowHideRespotDebugInfo()
        {
            game.RespotManager.ShowDebugInfo = !game.RespotManager.ShowDebugInfo;
        }

        public void OnShowHideProfiler()
        {
            game.ShowProfiler = !game.ShowProfiler;
        }

        public void OnRenderNumMeshesInfo()
        {
            game.Track.RenderNumMeshesInfo = !game.Track.RenderNumMeshesInfo;
        }

        /// <summary>
        /// Flips whether player 0 is forced under AI control; a second press gives control back.
        /// </summary>
        public void OnForcePlayer0AI()
        {
            game.PlayerInputManager.ForcePlayer0AIControl = !game.PlayerInputManager.ForcePlayer0AIControl;
        }

        public void OnDebugRenderAI()
        {
            game.AIManager.DebugRenderAI = !game.AIManager.DebugRenderAI;
        }

        public void OnRenderCameraFrustum()
        {
            game.CamerasManager.RenderPlayerCameraFrustum = !game.CamerasManager.RenderPlayerCameraFrustum;
        }

        public void OnRenderTrackMeshesBSpheres()
        {
            game.Track.RenderBoundingSpheres = !game.Track.RenderBoundingSpheres;
        }

        public void OnToggleDebugPause()
        {
            game.DebugPause = !game.DebugPause;
        }

        /// <summary>
        /// ForceFinishRace takes the zero-based finishing place for player 0, so 0 means first
        /// place.
        /// </summary>
        public void OnFinishRaceFirst()
        {
            game.ForceFinishRace(0);
        }

        public void OnFinishRaceSecond()
        {
            game.ForceFinishRace(1);
        }

        public void OnFinishRaceThird()
        {
            game.ForceFinishRace(2);
        }

        public void OnFinishRaceFourth()
        {
            game.ForceFinishRace(3);
        }

        public void OnFinishRaceFifth()
        {
            game.ForceFinishRace(4);
        }

        public void OnFinishRaceSixth()
        {
            game.ForceFinishRace(5);
        }

        public void OnFinishRaceSeventh()
        {
            game.ForceFinishRace(6);
        }

        public void OnFinishRaceEighth()
        {
            game.ForceFinishRace(7);
        }
    }
}
