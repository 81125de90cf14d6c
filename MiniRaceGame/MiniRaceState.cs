/*
 * Game state that runs one MiniRace. LoadContent creates the final render target, sprite batch and
 * sign-out hook. Activate builds the race from raceSetupInfo and raceResults, hooks its menu and
 * restart events, starts music and reports loading progress. Deactivate reverses this and unloads
 * the content manager. Update and Render need a prior Activate. The state never switches itself:
 * it only raises StateFinished and RestartRace, set by the race's events or by a gamepad player
 * signing out.
 */
#region Using Statements...

using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

using MiniRaceSetupInfo;

using Shared.GameStateMachine;
using Shared.Input;
using Shared.Utils;
#endregion

namespace MiniRaceGame
{
    public delegate void PauseEventDelegate(object sender);

    /////////////////////////////////////////////////////////////////////////////
    // Class MiniRaceState
    /////////////////////////////////////////////////////////////////////////////
    public class MiniRaceState : MiniRaceBaseState, IGameState
    {
        /// <summary>
        /// While false, OnSignedOutGamer ignores sign-outs.
        /// </summary>
        bool active = false;
        bool stateFinished = false;
        /// <summary>
        /// False throughout Activate and set true only at its end, so ContentReady tells a loader
        /// when the race is usable.
        /// </summary>
        bool contentLoaded = false;

        ContentManager contentManager = null;
        RaceResultsInfo raceResults = null;
        MiniRace miniRace = null;
        Song gameSong = null;

        bool paused = false;

        /// <summary>
        /// Only meaningful once stateFinished is true: true means restart, false means back to the
        /// menu.
        /// </summary>
        bool restartRace = false;

        /// <summary>
        /// Scales both the race update time and the render time; no shown code changes it from 1.
        /// </summary>
        float timeMultiplier = 1;
    #region Properties...
        public virtual bool Active
        {
            get { return active; }
        }

        public virtual bool StateFinished
        {
            get { return stateFinished; }
        }

        public virtual bool ContentReady
        {
            get { return contentLoaded; }
        }

        public bool RestartRace
        {
            get { return restartRace; }
        }

        public RaceResultsInfo RaceResults
        {
            get { return raceResults; }
            // Needs a value before Activate, which hands it to the new MiniRace, and before any
            // sign-out while active, which writes its QuitReason.
            set { raceResults = value; }
        }

        public MiniRace MiniRace
        {
            get { return miniRace; }
        }

        public bool Paused
        {
            get { return paused; }
        }
    #endregion

        #region Initialization...
        /// <summary>
        /// Only keeps the content manager; Deactivate calls Unload on it, discarding every asset
        /// loaded through it, including the song.
        /// </summary>
        public MiniRaceState(ContentManager contentManager)
        {
            Log.WriteLine("Constructor for the Mini Race State");
            this.contentManager = contentManager;
        }

        public virtual void LoadContent()
        {
            Log.WriteLine("Loading content for the main game state");

            Log.WriteLine("Creating Final Render target (independently of resolution)");
            CreateFinalRenderTarget();

            Log.WriteLine("Creating game sprite batch");
            SpriteBatch = new SpriteBatch(Graphics);

            Log.WriteLine("Registering the signed out callback");
            // SignedOut is a static event, so this handler can fire while the state is inactive,
            // which is why it checks active first.
            SignedInGamer.SignedOut += new EventHandler<SignedOutEventArgs>(OnSignedOutGamer);
        }

        public virtual void UnloadContent()
        {
            Log.WriteLine("Unloading content for the main game state");

            SpriteBatch = null;
            gameSong = null;

            DestroyRenderTargets();
        }

        /// <summary>
        /// Loading progress moves from 0 to 90 once the race is built, then to 100 after music
        /// starts and a forced garbage collection clears what loading left behind.
        /// </summary>
        public virtual void Activate(ILoadingProgressMgr loadingProgressMgr)
        {
            contentLoaded = false;
            
            Log.WriteLine("Activating MiniRace Game state");

            active = true;
            stateFinished = false;

            if (loadingProgressMgr != null)
            {
                loadingProgressMgr.FinishPercentage = 0;
                loadingProgressMgr.CurrentLoadingProcess = "Creating game objects";
            }
            
            //
            // Create mini race
            //
            miniRace = new MiniRace(contentManager, raceSetupInfo, raceResults);
            miniRace.LoadContent();

            // Subscribes only after the MiniRace exists; Deactivate unsubscribes before dropping
            // it.
            RegisterCallbacks(true);

            
            if (loadingProgressMgr != null)
            {
                loadingProgressMgr.FinishPercentage = 90f;
                loadingProgressMgr.CurrentLoadingProcess = "Finished creating game objects";
            }
          
            //
            // Load Game Music
            //
            Log.WriteLine("Load Game Music");
            LoadGameMusic();

            PlayGameMusic();

            GC.Collect();

            if (loadingProgressMgr != null)
            {
                loadingProgressMgr.FinishPercentage = 100;
            }
            contentLoaded = true;

            Log.WriteLine("Finished loading game state");
        }

        public virtual void Deactivate(ILoadingProgressMgr loadingProgressMgr)
        {
            Log.WriteLine("Deactivating MiniRace game state");

            // Unhooked before the race is unloaded and released, so its events no longer reach
            // this state.
            RegisterCallbacks(false);
            contentLoaded = false;

            miniRace.UnloadContent();
            miniRace = null;

            gameSong = null;
      
            // Any later Activate reloads assets through this manager.
            contentManager.Unload();
            
            active = false;
        }

        #endregion

        #region Update and Render...
        /// <summary>
        /// Passes gameTime unchanged even while paused; pausing affects only Render.
        /// </summary>
        public virtual void Update(GameTime gameTime)
        {
            miniRace.Update(gameTime, timeMultiplier);
        }

        public virtual void Render(float timeElapsedInSecs)
        {
            // The race draws into the resolution-independent target, not the back buffer.
            Graphics.SetRenderTarget(finalRenderTarget);
            
            // Paused, a 0.016 second frame becomes 0; running, it is multiplied by timeMultiplier,
            // 1 by default.
            float timeToProcess = paused ? 0.0f : timeElapsedInSecs;
            timeToProcess *= timeMultiplier;
            
            miniRace.Render(timeToProcess, finalRenderTarget);
            miniRace.DebugRender(timeToProcess);

            // The target is unbound before presenting, since XNA cannot sample a render target
            // while it is still set.
            Graphics.SetRenderTarget(null);
            
            PresentFinalRenderTarget();
        }
        #endregion

        #region Pause/Resume Support...
        public void Pause()
        {
            paused = true;
        }

        public void Resume()
        {
            paused = false;
        }
        #endregion

        #region Register Callbacks...
        /// <summary>
        /// Adds or removes the same two handlers; calling with true twice would subscribe each
        /// handler twice.
        /// </summary>
        void RegisterCallbacks(bool register)
        {
            if (register)
            {
                miniRace.GoBackToMenuEvent += OnGoBackToMenu;
                miniRace.RestartRaceEvent += OnRestartRace;
            }
            else
            {               
                miniRace.GoBackToMenuEvent -= OnGoBackToMenu;
                miniRace.RestartRaceEvent -= OnRestartRace;
            }
        }
        #endregion

        #region Soundtrack support...
        /// <summary>
        /// Music is optional: a load failure is logged and leaves gameSong null, so PlayGameMusic
        /// does nothing.
        /// </summary>
        private void LoadGameMusic()
        {
            try
            {
                gameSong = contentManager.Load<Song>("Music/Track_tecno_trailer-02");
            }
            catch (Exception e)
            {
                Log.WriteLine("Error loading game music (we just go on with no music):");
                Log.WriteLine(e.ToString());
                gameSong = null;
            }
        }

        private void PlayGameMusic()
        {
            if (gameSong != null)
            {
                try
                {
                    // The song loops. Volume is set only when the profile options exist: a
                    // MusicVolume of 80 gives 0.8; otherwise MediaPlayer keeps its current volume.
                    MediaPlayer.IsRepeating = true;
                    MediaPlayer.Play(gameSong);
                    if (raceSetupInfo != null &&
                        raceSetupInfo.UserProfile != null &&
                        raceSetupInfo.UserProfile.Options != null)
                    {
                        MediaPlayer.Volume = raceSetupInfo.UserProfile.Options.MusicVolume / 100.0f;
                    }
                }
                catch (Exception e)
                {
                    Log.WriteLine("Error trying to play game music: ");
                    Log.WriteLine(e.ToString());
                }
            }
        }

        #endregion

        #region Gamer Signed Out event...
        /// <summary>
        /// Finishes the race only when the signed-out gamer's PlayerIndex matches a player using a
        /// gamepad; keyboard players never trigger it.
        /// </summary>
        public void OnSignedOutGamer(object sender, SignedOutEventArgs args)
        {
            if (!active)
            {
                return;
            }

            bool goBackToMenu = false;
            int i = 0;

            // Stops at the first matching player. For example, a player on GamePadTwo matches a
            // gamer signing out as PlayerIndex.Two.
            while(!goBackToMenu && i < raceSetupInfo.PlayerInfos.Length)
            {
                InputType inputType = raceSetupInfo.PlayerInfos[i].InputType;
                if (inputType >= InputType.GamePadOne && inputType <= InputType.GamePadFour)
                {
                    // Relies on GamePadOne to GamePadFour having the same numeric values as
                    // PlayerIndex.One to Four.
                    PlayerIndex player = (PlayerIndex)inputType;

                    if (player == args.Gamer.PlayerIndex)
                    {
                        goBackToMenu = true;
                    }
                }

                i++;
            }
            if (goBackToMenu)
            {
                stateFinished = true;
                restartRace = false;
                // Dereferences raceResults, so it must be set whenever this state is active.
                raceResults.QuitReason = EQuitRaceReason.ControllerDisconnection;
            }
        }
        #endregion

        #region Event handlers for events fired from the mini race game specific gui...
        /// <summary>
        /// Ends the state without restart.
        /// </summary>
        public void OnGoBackToMenu()
        {
            stateFinished = true;
            restartRace = false;
        }

        /// <summary>
        /// Ends the state and asks for the race to be restarted.
        /// </summary>
        public void OnRestartRace()
        {
            stateFinished = true;
            restartRace = true;
        }      
        #endregion
    }

}
