/*
 * Owns the players of one race and drives them each frame from the per-frame data held in Input.
 * The constructor builds one Player per setup entry and puts each on its start-grid slot;
 * LoadContent then loads them, binds the telemetry HUD to the first player's vehicle, creates the
 * sound manager and exposes that player's car description to the live editor. Update runs the
 * players, then the leaderboard, then the race state machine (PreRace, Countdown, Race,
 * PlayerFinished, RaceFinished), then sound. UnloadContent releases sound, removes the editor
 * entries and nulls the players array, so Update and Render cannot run after it.
 */
#region Using statements

using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

using MiniRaceSetupInfo;

using Shared;
using Shared.Graphics;
using Shared.LiveParamsEditor;
using Shared.Physics;
using Shared.Utils;
using PlayerInput;
using TrackLogic;
#endregion

namespace PlayerLogic
{
    /// <summary>
    /// Class to handle all the players, input and race state
    /// </summary>
    public class PlayerManager
    {
        /// <summary>
        /// Update reads deltaTime and one playerInput entry per player index from this object, so
        /// the caller fills it before each Update; a replacement must already be sized for the
        /// player count, as the constructor does for the default one with Reset.
        /// </summary>
        public PlayerManagerInput Input
        {
            get { return this.input; }
            set { this.input = value; }
        }
        /// <summary>
        /// Sized to the player count by the Reset call in the constructor.
        /// </summary>
        private PlayerManagerInput input = new PlayerManagerInput();

        public RaceSetupInfo RaceSetupInfo { get; private set; }
        public PlayerInputManager PlayerInputManager { get; private set;  }
        public TrackLogic.TrackLogic TrackLogic { get; private set; }
        public PlayerSoundFXManager SoundFXManager { get { return this.soundFXManager; } }

        /// <summary>
        /// Set from RaceSetupInfo.TotalLaps in the constructor, so the field initializer of 3 is
        /// overwritten.
        /// </summary>
        public int NumberOfLaps { get { return this.numberOfLaps; } }
        /// <summary>
        /// Grows only while the state is Race or PlayerFinished, so it leaves out the countdown and
        /// stops once the race is finished.
        /// </summary>
        public float RaceTime { get { return this.raceTime; } }

        private Player[] players;
        public Player[] Players { get { return players; } }

        private Leaderboard leaderboard;
        internal Leaderboard Leaderboard { get { return leaderboard; } }

        private int numberOfLaps = 3;

        private float raceTime = 0f;
        /// <summary>
        /// Seconds left in the Countdown state; set to 0 when it expires so the debug text never
        /// shows a negative value.
        /// </summary>
        private float countdownTimer = 3f;
        /// <summary>
        /// Grace period in seconds after one of several humans finishes; reset to 15 on entering
        /// PlayerFinished and set to 0 by FinishRace.
        /// </summary>
        private float finishTimer = 15f;
        public RaceState RaceState { get { return this.raceState; } }
        public float CountdownTimer { get { return this.countdownTimer; } } //For debug purposes only
        public float FinishTimer { get { return this.finishTimer; } } //For debug purposes only

        /// <summary>
        /// Every race starts in PreRace; only UpdateState, SkipToCountdown and FinishRace change
        /// it.
        /// </summary>
        private RaceState raceState  = RaceState.PreRace;

        private PlayerSoundFXManager soundFXManager;

        public int NumberOfPlayers { get { return players.Length; } }

        //Other Info
        public TelemetryHud TelemetryHud { get; set; }
        public bool ShowTelemetryHud { get; set; }
        public bool ShowVehicles { get; set; }
        public bool ShowStateDebugInfo { get; set; }


        /// <summary>
        /// The same object as players[0].VehicleDesc, handed to the live editor;
        /// OnTweakPlayerDescChanged pushes it back into that player after an edit.
        /// </summary>
        private CarDesc tweakPlayerCarDesc;

        #region Initialize/End

        /// <summary>
        /// Player i gets PlayerInfos[i], index i and grid position i, so PlayerInfos and the start
        /// grid must cover at least NumberOfPlayers entries.
        /// </summary>
        public PlayerManager(RaceSetupInfo raceSetupInfo, PlayerInputManager playerInputManager, TrackLogic.TrackLogic trackLogic)
        {
            this.RaceSetupInfo = raceSetupInfo;
            this.PlayerInputManager = playerInputManager;
            this.TrackLogic = trackLogic;

            this.input.Reset(raceSetupInfo.NumberOfPlayers);
            this.numberOfLaps = raceSetupInfo.TotalLaps;
            this.leaderboard = new Leaderboard(this);

            this.players = new Player[raceSetupInfo.NumberOfPlayers];

            for (int i = 0; i < this.players.Length; i++)
            {
                this.players[i] = new Player(raceSetupInfo.PlayerInfos[i], this, i);
                this.players[i].SetPosition(trackLogic.StartGrid.GetInitialPosition(i));
            }

            
            // Bound to no vehicle until LoadContent rebinds it to the first player's vehicle.
            this.TelemetryHud = new TelemetryHud(null);
            this.ShowTelemetryHud = false;
            this.ShowVehicles = true;
            this.ShowStateDebugInfo = false;
        }

        /// <summary>
        /// Every player is loaded even after one fails, and false is returned if any failed. It
        /// needs at least one player, since players[0] is read afterwards.
        /// </summary>
        public bool LoadContent(ContentManager content)
        {
            bool ok = true;

            foreach (Player p in players)
            {
                if (!p.LoadContent(content))
                {
                    ok = false;
                }
            }

            this.TelemetryHud = new TelemetryHud(this.players[0].Vehicle);
            // The sound manager must exist before RegisterTweakVariables, which registers its
            // Config.
            this.soundFXManager = new PlayerSoundFXManager(this);

            RegisterTweakVariables(this.RaceSetupInfo);

            return ok;
        }

        public void UnloadContent()
        {
            // Sound is released while the players still exist; afterwards the references are
            // dropped, while TrackLogic is kept.
            this.soundFXManager.Release();

            UnregisterTweakVariables();

            foreach (Player player in players)
            {
                player.UnloadContent();
            }

            this.players = null;
            this.RaceSetupInfo = null;
            this.PlayerInputManager = null;
            this.soundFXManager = null;
        }

        /// <summary>
        /// Only the first player's description is exposed. Each entry is keyed by its display
        /// string, and UnregisterTweakVariables removes entries by those exact strings, so any new
        /// entry here needs a matching unregister call.
        /// </summary>
        private void RegisterTweakVariables(RaceSetupInfo raceSetupInfo)
        {
            LiveEditorInGameManager tweakManager = LiveEditorInGameManager.Instance;

            this.tweakPlayerCarDesc = players[0].VehicleDesc;

            //Register car description
            tweakManager.RegisterObject("Vehicle Physics parameters", this.tweakPlayerCarDesc,         this.OnTweakPlayerDescChanged);
            tweakManager.RegisterObject("Player Rear Wheels parameters", this.tweakPlayerCarDesc.RearWheelsDesc, this.OnTweakPlayerDescChanged);
            tweakManager.RegisterObject("Player Frontal Wheels parameters", this.tweakPlayerCarDesc.FrontalWheelsDesc, this.OnTweakPlayerDescChanged);
            tweakManager.RegisterObject("Engine parameters", this.tweakPlayerCarDesc.EngineDesc, this.OnTweakPlayerDescChanged);
            tweakManager.RegisterObject("Gear Box parameters", this.tweakPlayerCarDesc.GearBoxDesc, this.OnTweakPlayerDescChanged);

            // No callback: the editor changes the config object in place and nothing needs to be
            // reapplied.
            tweakManager.RegisterObject("Player Sound Config", this.soundFXManager.Config, null);


            //Register curves
            tweakManager.RegisterCurve("Steering Vs Speed", this.tweakPlayerCarDesc.SteeringVsSpeed, this.OnTweakPlayerDescChanged);
            tweakManager.RegisterCurve("Torque vs RPM", this.tweakPlayerCarDesc.EngineDesc.EngineTorqueVsRPM, this.OnTweakPlayerDescChanged);

            tweakManager.RegisterCurve("Slip Ratio Curve Rear Wheels", this.tweakPlayerCarDesc.RearWheelsDesc.SlipRatioCurve, this.OnTweakPlayerDescChanged);
            tweakManager.RegisterCurve("Slip Angle Curve Rear Wheels", this.tweakPlayerCarDesc.RearWheelsDesc.SlipAngleCurve, this.OnTweakPlayerDescChanged);
            tweakManager.RegisterCurve("Slip Angle Factor Vs Speed Rear Wheels", this.tweakPlayerCarDesc.RearWheelsDesc.SlipAngleFactorVsSpeed, this.OnTweakPlayerDescChanged);

            tweakManager.RegisterCurve("Slip Ratio Curve Frontal Wheels", this.tweakPlayerCarDesc.FrontalWheelsDesc.SlipRatioCurve, this.OnTweakPlayerDescChanged);
            tweakManager.RegisterCurve("Slip Angle Curve Frontal Wheels", this.tweakPlayerCarDesc.FrontalWheelsDesc.SlipAngleCurve, this.OnTweakPlayerDescChanged);
            tweakManager.RegisterCurve("Slip Angle Factor Vs Speed Frontal Wheels", this.tweakPlayerCarDesc.FrontalWheelsDesc.SlipAngleFactorVsSpeed, this.OnTweakPlayerDescChanged);

            tweakManager.RegisterCurve("AngVel Damping Vs Drifting", this.tweakPlayerCarDesc.AngularVelDampingVsDriftingFactor, this.OnTweakPlayerDescChanged);
            tweakManager.RegisterCurve("Drift Force Vs Drifting", this.tweakPlayerCarDesc.DriftForceVsDriftingFactor, this.OnTweakPlayerDescChanged);
            tweakManager.RegisterCurve("Drift Force Vs Speed", this.tweakPlayerCarDesc.DriftForceVsVelocity, this.OnTweakPlayerDescChanged);
            tweakManager.RegisterCurve("Grip Vs Time Since Drift Rear Wheels", this.tweakPlayerCarDesc.RearWheelsDesc.GripFactorVsTimeSinceFinishDrifting, this.OnTweakPlayerDescChanged);
            tweakManager.RegisterCurve("Grip Vs Time Since Drift Frontal Wheels", this.tweakPlayerCarDesc.FrontalWheelsDesc.GripFactorVsTimeSinceFinishDrifting, this.OnTweakPlayerDescChanged);
        }

        private void UnregisterTweakVariables()
        {
            LiveEditorInGameManager tweakManager = LiveEditorInGameManager.Instance;

            // Only this path checks the editor instance for null; registration assumes it exists.
            if (tweakManager != null)
            {
                tweakManager.UnregisterObject("Vehicle Physics parameters");
                tweakManager.UnregisterObject("Player Rear Wheels parameters");
                tweakManager.UnregisterObject("Player Frontal Wheels parameters");
                tweakManager.UnregisterObject("Engine parameters");
                tweakManager.UnregisterObject("Gear Box parameters");

                tweakManager.UnregisterObject("Player Sound Config");


                tweakManager.UnregisterCurve("Steering Vs Speed");
                tweakManager.UnregisterCurve("Torque vs RPM");

                tweakManager.UnregisterCurve("Slip Ratio Curve Rear Wheels");
                tweakManager.UnregisterCurve("Slip Angle Curve Rear Wheels");
                tweakManager.UnregisterCurve("Slip Angle Factor Vs Speed Rear Wheels");

                tweakManager.UnregisterCurve("Slip Ratio Curve Frontal Wheels");
                tweakManager.UnregisterCurve("Slip Angle Curve Frontal Wheels");
                tweakManager.UnregisterCurve("Slip Angle Factor Vs Speed Frontal Wheels");

                tweakManager.UnregisterCurve("AngVel Damping Vs Drifting");

                tweakManager.UnregisterCurve("Drift Force Vs Drifting");
                tweakManager.UnregisterCurve("Drift Force Vs Speed");
                tweakManager.UnregisterCurve("Grip Vs Time Since Drift Rear Wheels");
                tweakManager.UnregisterCurve("Grip Vs Time Since Drift Frontal Wheels");
            }
        }
        #endregion

        #region Update/Render

        /// <summary>
        /// Update the players taking into account the input fed via the Input property
        /// </summary>
        public void Update()
        {
            // Players are updated in index order with their own input entry. The leaderboard runs
            // after all of them, then the state machine, so a finish this frame is seen before
            // sound is handled.
            Profiler profiler = Profiler.Instance;

            profiler.StartProfiling("Player's Update");

                int numberOfPlayers = players.Length;

                for (int i = 0; i < numberOfPlayers; i++)
                {
                    players[i].Update(input.deltaTime, input.playerInput[i]);
                }

            profiler.EndProfiling("Player's Update");

            leaderboard.Update(input.deltaTime);

            UpdateState();

            profiler.StartProfiling("soundFXManager.Update");
                // Once the race is finished, all sounds are stopped on every frame instead of
                // being updated.
                if (raceState != RaceState.RaceFinished)
                    soundFXManager.Update(input.deltaTime);
                else
                    soundFXManager.StopAllSounds();
            profiler.EndProfiling("soundFXManager.Update");
        }



        /// <summary>
        /// Renders the players
        /// </summary>
        /// <param name="techniqueName">Define how to render</param>
        /// <param name="camera">the camera position</param>
        /// <param name="playerVisibility">Defines which players should be renderer</param>
        /// <param name="parameters">Specify parameters to use in the shaders.</param>
        public void Render(string techniqueName, BaseCamera camera, bool[] playerVisibility, List<PairParameterName> parameters)
        {
            // playerVisibility is indexed by player index and needs at least NumberOfPlayers
            // entries; with ShowVehicles off, nothing is drawn.
            if (this.ShowVehicles)
            {
                int numberOfPlayers = players.Length;

                for (int i = 0; i < numberOfPlayers; i++)
                {
                    if (playerVisibility[i])
                    {
                        players[i].Render(techniqueName, camera, parameters);
                    }
                }
            }
        }

        /// <summary>
        /// Render debug info and players debug render
        /// </summary>
        public void DebugRender()
        {
            if (this.ShowStateDebugInfo)
            {
                RaceStateDebugRender();
            }

            // Each player's own debug render runs whatever the display flags are.
            foreach (Player p in players)
            {
                p.DebugRender();
            }

            if (this.ShowTelemetryHud)
            {
                this.TelemetryHud.DebugRender(this.RaceSetupInfo.Drawer);
            }
        }

        #endregion

        public Player GetPlayer(int index)
        {
            return this.players[index];
        }

        public void SkipToCountdown()
        {
            // Has an effect only in PreRace; in later states the call does nothing.
            if(this.raceState == RaceState.PreRace)
                this.raceState = RaceState.Countdown;
        }

        public void StopAllSounds()
        {
            this.soundFXManager.StopAllSounds();
        }



        #region Private Methods

        //Change race state
        private void UpdateState()
        {
            int numberOfPlayers = players.Length;

            // Time is added before the switch, so the frame that leaves Countdown is not counted
            // and the frame on which the race finishes is.
            if (raceState == RaceState.Race || raceState == RaceState.PlayerFinished)
                raceTime += input.deltaTime;

            switch (raceState)
            {
                case RaceState.PreRace:
                    // Leaves PreRace on the first update once looping tracks are set; otherwise
                    // the race waits for SkipToCountdown.
                    if (this.RaceSetupInfo.LoopingTracks != null)
                        raceState = RaceState.Countdown;
                    break;
                case RaceState.Countdown:
                    // With deltaTime 0.016, the default 3 seconds runs out after about 188
                    // updates.
                    countdownTimer -= input.deltaTime;
                    if (countdownTimer <= 0f)
                    {
                        raceState = RaceState.Race;
                        countdownTimer = 0f;
                    }
                    break;
                case RaceState.Race:
                    // When a finished human is found, the humans are counted: with more than one,
                    // the race moves to PlayerFinished with a fresh 15 second timer; with a single
                    // human, it ends at once. The loop goes on after the state changes, so another
                    // finished human on the same frame resets the timer again.
                    int finishedPlayersCount = 0;
                    for (int i = 0; i < numberOfPlayers; i++)
                    {
                        if (players[i].RaceFinished) finishedPlayersCount += 1;

                        if (players[i].IsHuman && players[i].RaceFinished)
                        {
                            int humanPlayersCount = 0;
                            for (int j = 0; j < numberOfPlayers; j++)
                            {
                                if (players[j].IsHuman) humanPlayersCount += 1;
                            }

                            if (humanPlayersCount > 1)
                            {
                                raceState = RaceState.PlayerFinished;
                                finishTimer = 15f;
                            }
                            else
                            {
                                FinishRace();
                            }
                        }
                    }
                    // A finished human has already changed the state in the loop, so in practice
                    // this path ends races that have no human players once every car is done; the
                    // state check keeps FinishRace from running twice.
                    if (finishedPlayersCount == players.Length && raceState == RaceState.Race)
                    {
                        FinishRace();
                    }
                    break;
                case RaceState.PlayerFinished:
                    // A player counts as done when its input type is not Human or it has finished.
                    // For example, with two humans, the second one has up to 15 seconds after the
                    // first finishes before the race is forced to end.
                    finishTimer -= input.deltaTime;

                    bool allHumanPlayersFinished = true;

                    for (int i = 0; i < numberOfPlayers; i++)
                    {
                        allHumanPlayersFinished = allHumanPlayersFinished && (input.playerInput[i].playerInput.PlayerType != PlayerInput.PlayerInputType.Human || players[i].RaceFinished);
                    }

                    if (finishTimer <= 0f || allHumanPlayersFinished)
                    {
                        FinishRace();
                    }
                    break;
                case RaceState.RaceFinished:
                    break;
            }
        }

        /// <summary>
        /// Shows the current state and, in the two timed states, the seconds left.
        /// </summary>
        private void RaceStateDebugRender()
        {
            DrawHelper drawer = this.RaceSetupInfo.Drawer;

            drawer.DrawTextLine("Current State: " + raceState.ToString());

            switch (raceState)
            {
                case RaceState.PreRace:
                    break;
                case RaceState.Countdown:
                    drawer.DrawTextLine("Countdown: " + this.countdownTimer.ToString());
                    break;
                case RaceState.Race:
                    break;
                case RaceState.PlayerFinished:
                    drawer.DrawTextLine("Countdown: " + this.finishTimer.ToString());
                    break;
                case RaceState.RaceFinished:
                    break;
            }
        }

        /// <summary>
        /// Marks the race finished and makes every player who has not finished call
        /// ForceFinishRace, so all players end in the finished state.
        /// </summary>
        private void FinishRace()
        {
            raceState = RaceState.RaceFinished;
            finishTimer = 0f;

            foreach (Player p in players)
            {
                if (!p.RaceFinished)
                    p.ForceFinishRace();
            }
        }
        #endregion

        #region Update from tweak variables

        /// <summary>
        /// The argument is ignored: whichever part was edited, the whole shared description is
        /// reapplied to the first player.
        /// </summary>
        public void OnTweakPlayerDescChanged(object obj)
        {
            players[0].UpdatePhysicsProperties( this.tweakPlayerCarDesc );
        }

        #endregion
    }
}
