using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;

using Shared.GUI2D;
using Shared.Input;
using Shared.Utils;
using Shared.GameStateMachine;

using Sound;

using Graphics;

using MiniRaceSetupInfo;

// These classes implement the main menu screen seen once the player has been logged in. It should implement 4 main 
// options: single race, season mode, options & credits.

namespace MiniRaceFrontEnd
{
    /// <summary>
    /// Front-end game state: owns every menu screen, the background scene and the menu music. It
    /// switches between screens in response to their events, and it reports StateFinished when a
    /// race should start or the game should quit.
    /// </summary>
    public class FrontEndState: MiniRaceBaseState, IGameState
    {
        // Enum for all the possible screens
        private enum ScreenNames
        {
            InitialScreen,
            MainMenu,
            SelectTrackScreen,
            RaceConfigScreen,
            VehicleSelectionScreen,
            OptionsScreen,
            SeasonMainScreen,
            SelectCarScreen,
            BuyNewCarScreen,
            SeasonSelectTrackScreen,
            CompanyLogoScreen,
            CreditsScreen,
            /// <summary>
            /// Must stay last: its value sizes the screens array. Every screen above needs an
            /// entry, or the casts in RegisterCallbacks fail on a null slot.
            /// </summary>
            NumberOfScreens
        };

        // Member vars related to this FrontEnd state
        private bool active;
        private bool stateFinished;
        private bool contentLoaded;
        private ContentManager contentManager;

        // FrontEnd State specific components
        private UserProfile userProfile; // User profile loaded for the signed in gamer.
        /// <summary>
        /// Read by Activate to choose which screen to return to after a race.
        /// </summary>
        private RaceResultsInfo raceResultsInfo; // Results of a race if we're returning from one, null otherwise.

        // Music
        private Song frontendSong;

        // Scene
        private FrontEndScene frontEndScene;

        // ************ Screens *************
        private MiniRaceScreen[] screens; // All the screens
        private MiniRaceScreen activeScreen; // Active Screen

        #region Properties
        public virtual bool Active 
        { 
            get 
            { 
                return this.active; 
            } 
        }

        public virtual bool StateFinished
        {
            get
            {
                return this.stateFinished;
            } 
        }

        public virtual bool ContentReady 
        { 
            get 
            { 
                return this.contentLoaded; 
            } 
        }

        // This property is provided to give access to the content manager to let the front end (initial screen)
        // load the profiles.
        public ContentManager Content { get { return this.contentManager; } }

        // Property to give access to the user profile to stuff that comes from other classes
        public UserProfile UserProfile { get { return this.userProfile; } }

        public override RaceSetupInfo RaceSetupInfo { get { return this.raceSetupInfo; } }

        // Property to give access to the race results data from other scenes.
        internal RaceResultsInfo RaceResultsInfo { get { return this.raceResultsInfo; } }

        // Property to give access to the scene and allow those other screens to be able to render the backgrund scene
        public FrontEndScene FrontEndScene { get { return this.frontEndScene; } }

        // Indicates whether the application should exit after all resources of this front end state have been unloded.
        public bool QuitWhenExit { get; private set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Screens are only constructed here; their resources load later in LoadContent.
        /// raceSetupInfo.Graphics must be valid at this point, since the sprite batch, plain
        /// texture and scene are all built from it.
        /// </summary>
        public FrontEndState(ContentManager contentMgr, RaceSetupInfo raceSetupInfo, RaceResultsInfo raceResultsInfo)
        {
            Log.WriteLine("Constructor for the front end state");

            this.contentManager = contentMgr;
            this.raceSetupInfo = raceSetupInfo;
            this.raceResultsInfo = raceResultsInfo;
            this.userProfile = null;
            this.QuitWhenExit = false;

            // Register to sign out event to show the login screen when that event occurs. Note this means
            // that once a player signs out, he must sign in again.
            Log.WriteLine("Registering the signed out callback");
            // The handler is removed again in UnloadContent.
            Microsoft.Xna.Framework.GamerServices.SignedInGamer.SignedOut += OnSignedOutGamer;

            // Get a couple of graphics and input managers, we will need them to initialise the screens.
            Log.WriteLine("Creating Front End Sprite Batch");
            this.SpriteBatch = new SpriteBatch(raceSetupInfo.Graphics);

            // Create the plain color texture (used for drawing frames, rectangles, etc.)
            PlainColorTexture.CreatePlainTexture(raceSetupInfo.Graphics);

            // Load the icons of availabe cars. We will need this later
            Log.WriteLine("Loading Vehicle Icons");
            AvailableVehicles.LoadVehicleIcons(this.contentManager);

            // Create the scene for the background of the front end
            Log.WriteLine("Creating Front End background Scene");
            this.frontEndScene = new FrontEndScene(
                raceSetupInfo.Graphics, 
                contentManager, 
                raceSetupInfo.GraphicsQualitySetup);

            // The Window rectanjule
            Log.WriteLine("Creating all the screens for the front end state");
            // The window rectangle is taken from the back buffer size at construction time, and
            // every screen receives this same rectangle.
            Rectangle frontEndWindowRect = new Rectangle(
                0, 
                0, 
                this.Graphics.PresentationParameters.BackBufferWidth, 
                this.Graphics.PresentationParameters.BackBufferHeight);

            // Create all the screens... 
            screens = new MiniRaceScreen[(int)ScreenNames.NumberOfScreens];

            screens[(int)ScreenNames.InitialScreen] = new InitialScreen(
                this.Content, 
                this.Graphics,
                this.SpriteBatch, 
                this.InputManager, 
                frontEndWindowRect,
                this.frontEndScene);

            screens[(int)ScreenNames.CompanyLogoScreen] = new CompanyLogoScreen(
                this.Content, 
                this.Graphics,
                this.SpriteBatch,
                this.InputManager,
                frontEndWindowRect,
                this.frontEndScene);

            screens[(int)ScreenNames.MainMenu] = new MainMenuScreen(
                this.Content,
                this.Graphics,
                this.SpriteBatch, 
                this.InputManager, 
                frontEndWindowRect,
                this.frontEndScene);

            screens[(int)ScreenNames.SelectTrackScreen] = new SelectTrackScreen(
                this.Content,
                this.Graphics,
                this.SpriteBatch,
                this.InputManager,
                frontEndWindowRect,
                this.frontEndScene,
                raceSetupInfo);

            screens[(int)ScreenNames.RaceConfigScreen] = new RaceConfigScreen(
                this.Content,
                this.Graphics,
                this.SpriteBatch,
                this.InputManager,
                frontEndWindowRect,
                this.frontEndScene,
                raceSetupInfo);

            screens[(int)ScreenNames.VehicleSelectionScreen] = new VehicleSelectionScreen(
                this.Content, 
                this.Graphics,
                this.SpriteBatch,
                this.InputManager,
                frontEndWindowRect,
                this.frontEndScene,
                raceSetupInfo);

            screens[(int)ScreenNames.OptionsScreen] = new OptionsScreen(
                this.Content,
                this.Graphics,
                this.SpriteBatch,
                this.InputManager,
                frontEndWindowRect,
                this.frontEndScene);

            screens[(int)ScreenNames.SeasonMainScreen] = new SeasonMainScreen(
                this.Content,
                this.Graphics,
                this.SpriteBatch,
                this.InputManager,
                frontEndWindowRect,
                this.frontEndScene);

            screens[(int)ScreenNames.SelectCarScreen] = new SelectCarScreen(
                this.Content,
                this.Graphics,
                this.SpriteBatch, 
                this.InputManager,
                frontEndWindowRect, 
                this.frontEndScene);

            screens[(int)ScreenNames.BuyNewCarScreen] = new BuyNewCarScreen(
                this.Content,
                this.Graphics,
                this.SpriteBatch, 
                this.InputManager, 
                frontEndWindowRect, 
                this.frontEndScene);

            screens[(int)ScreenNames.SeasonSelectTrackScreen] = new SeasonSelectTrackScreen(
                this.Content, 
                this.Graphics, 
                this.SpriteBatch,
                this.InputManager, 
                frontEndWindowRect, 
                this.frontEndScene,
                raceSetupInfo);

            screens[(int)ScreenNames.CreditsScreen] = new CreditsScreen(
                this.Content,
                this.Graphics,
                this.SpriteBatch,
                this.InputManager,
                frontEndWindowRect,
                this.frontEndScene);

            // Done!
            Log.WriteLine("Successfully finished the FrontEndState constructor");
        }
        #endregion

        #region IGameState Methods
        /// <summary>
        /// Must run after the constructor, because it loads resources for the screens the
        /// constructor filled in. The audio manager is created before the screens load, since the
        /// code notes that screens need it.
        /// </summary>
        public virtual void LoadContent()
        {
            Log.WriteLine("Loading Content for FrontEndState");

            // Create the render target that all renders will target first, for APIs that allow to have a resolution
            // different than the one of the window.
            Log.WriteLine("Creating final target to render to (independently of resolution)");
            this.CreateFinalRenderTarget();

            // Load the audio manager needed by screens
            GUIAudioManager.Create(
                SoundFXNames.AudioEngineFilename, 
                "Content/SoundFX/Wave Bank.xwb", 
                "Content/SoundFX/Sound Bank.xsb");

            // Load the content of al the different menu screens, as well as create the delegates for the events
            // they export to hook the following screens in the progression of screens. Also, we need to create the
            // the object that manages the events for a Primary Button Push (A Button in 360, Start or Return key in
            // keyboar, etc.)
            Log.WriteLine("Loading Content for the different screens");
            // Every slot must be filled here; an empty slot would throw when LoadResources is
            // called on it.
            foreach (Screen screen in this.screens)
            {
                screen.LoadResources();
            }

            // Load resource for the background scene
            Log.WriteLine("Loading Content for the Front End background Scene");
            this.frontEndScene.LoadContent();

            // Load music for the front end
            Log.WriteLine("Loading Frontend Music");
            this.LoadFrontendMusic();

            // Done!, we've loaded the content of the front end state.
            Log.WriteLine("Successfully finished loading content");
        }

        /// <summary>
        /// Drops references to screens, scene, profile and setup. After this, Activate,
        /// RegisterCallbacks and Render cannot run again without rebuilding the state.
        /// </summary>
        public virtual void UnloadContent()
        {
            // Get rid of everything!
            Microsoft.Xna.Framework.GamerServices.SignedInGamer.SignedOut -= OnSignedOutGamer;
            this.SpriteBatch = null;

            userProfile = null;
            raceSetupInfo = null;

            // FrontEnd stuff, unload all screens
            screens = null;

            // Destroy all the elements of the scene.
            this.frontEndScene.UnloadContent();
            this.frontEndScene = null;

            // Unload all audio related stuff.
            GUIAudioManager.Destroy();

            // Unload all the music
            this.frontendSong = null;

            // Destroy the render target we used to render all the front end
            this.DestroyRenderTargets();
        }

        /// <summary>
        /// contentLoaded stays false until the very end, so ContentReady only reports true once the
        /// screen, callbacks and music are all set up.
        /// </summary>
        public virtual void Activate(ILoadingProgressMgr loadingProgressMgr)
        {
            // Mark the gamestate as active (in case it starts initialising something)
            this.contentLoaded = false;
            this.active = true;
            this.stateFinished = false;

            // Update the profile given that maybe there is a new user profile.
            if (this.userProfile != null)
            {
                this.userProfile.Update();
            }

            // Activate music
            this.PlayFrontendMusic();

            // Determine which screen should be the active one. If we come from a previous race, because we just 
            // finished a race, we treat the results of the race and determine whether we should go back to the
            // front end or something else happens.
            MiniRaceScreen targetScreen;
            // With no profile or no race results, the state is treated as a fresh start and opens
            // on the logo screen. After a race: RaceFinished or EndRequested go to the initial screen;
            // ExitFromMenu or a Disqualified single race go to the main menu; a Disqualified season
            // race goes to the season menu; any other reason goes to the initial screen.
            if (this.userProfile != null && this.raceResultsInfo != null)
            {
                if (this.raceResultsInfo.QuitReason == EQuitRaceReason.RaceFinished ||
                    this.raceResultsInfo.QuitReason == EQuitRaceReason.EndRequested)
                {
                    targetScreen = this.screens[(int)ScreenNames.InitialScreen];
                }
                else if (this.raceResultsInfo.QuitReason == EQuitRaceReason.ExitFromMenu ||
                    (this.raceResultsInfo.QuitReason == EQuitRaceReason.Disqualified && !this.raceResultsInfo.SeasonModeRace))
                {
                    targetScreen = this.screens[(int)ScreenNames.MainMenu];
                }
                else if (this.raceResultsInfo.QuitReason == EQuitRaceReason.Disqualified && this.raceResultsInfo.SeasonModeRace)
                {
                    targetScreen = this.screens[(int)ScreenNames.SeasonMainScreen];
                }
                else
                {
                    targetScreen = this.screens[(int)ScreenNames.InitialScreen];
                }
            }
            else
            {
                // Fresh starts go to the logo screen, which hands over to the initial screen once
                // it finishes.
                targetScreen = this.screens[(int)ScreenNames.CompanyLogoScreen]; // goes throug logo screen
            }

            // Set the scene
            this.frontEndScene.SetRenderParameters();

            // Bind the new user profile to the raceSetup
            this.raceSetupInfo.UserProfile = this.userProfile;

            // Now move to the target screen and change it. If there's no user profile we'll always use the first
            // screen.
            this.ChangeScreen(targetScreen);

            // Register all callbacks, everything will be ready now
            this.RegisterCallbacks(true);

            // Clean all memory that has not been used... it will be a lot after all the races and the menu
            System.GC.Collect();

            // Finish!
            if (loadingProgressMgr != null)
            {
                loadingProgressMgr.FinishPercentage = 100.0f;
            }
            this.contentLoaded = true;
        }


        /// <summary>
        /// The active screen is set to null first so it deactivates while its callbacks are still
        /// wired. The final profile is then written back into raceSetupInfo for the next state.
        /// </summary>
        public virtual void Deactivate(ILoadingProgressMgr loadingProgressMgr)
        {
            // Change to null screen so that the callbacks for the current active screen are, so that it frees all possible
            // related resources
            this.ChangeScreen(null);

            // Mark the game state as unloaded (in case it starts releasing something) and unactive.
            this.contentLoaded = false;
            this.active = false;

            // Update the profile if necessary
            if (this.userProfile != null)
            {
                this.userProfile.Update();
                raceSetupInfo.UserProfile = this.userProfile;
            }

            // Unregister callbacks
            this.RegisterCallbacks(false);
        }

        public virtual void Update(GameTime gameTime)
        {
            // Screens are updated with seconds as a float, not with the GameTime object.
            float timeElapsedInSecs = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Update the screen - if any.
            if (this.activeScreen != null)
            {
                this.activeScreen.Update(timeElapsedInSecs);
            }
        }

        public virtual void Render(float timeElapsedInSecs)
        {
            // Set the render target to render to our final render target
            this.Graphics.SetRenderTarget(this.finalRenderTarget);

            // Render in black to avoid clearing render queues... we won't see the black anyway because there's always
            // a background image.
            this.Graphics.Clear(Color.Black);

            // When activeScreen is null, for example after a season race has started, only the
            // black clear reaches the final target.
            if (this.activeScreen != null)
            {
                this.activeScreen.Render(timeElapsedInSecs, this.finalRenderTarget);
            }

            // Now present our final render target to the back buffer. 
            this.Graphics.SetRenderTarget(null);
            this.PresentFinalRenderTarget();
        }
        #endregion

        #region Other Private Methods to deal with Screens

        /// <summary>
        /// Deactivates the old screen before activating the new one, so two screens never hold
        /// input at once. Passing null just deactivates the current screen. Input goes to GamePadOne
        /// until a profile exists, after which it goes to the profile's InputType.
        /// </summary>
        private void ChangeScreen(MiniRaceScreen newScreen)
        {
            // Deactivate the current one if not null
            if (this.activeScreen != null)
            {
                this.activeScreen.Deactivate();
            }

            // Set the now one
            this.activeScreen = newScreen;

            // Activate it
            if (this.activeScreen != null)
            {
                InputType activeUserInputType = InputType.GamePadOne;

                if (this.userProfile != null)
                {
                    activeUserInputType = this.userProfile.InputType;
                }

                this.activeScreen.Activate(activeUserInputType);
            }

            // The profile is updated on every screen change, including a change to null.
            if (this.userProfile != null)
            {
                this.userProfile.Update();
            }
        }

        #endregion

        #region Private Methods to deal with CALLBACKS that deal with user controls and progression trhough screens

        /// <summary>
        /// Attaches or detaches every screen-to-screen transition. The handler lists for true and
        /// false must match exactly; a handler left out of the removal list would fire again after
        /// the next Activate adds it a second time. Removing a newly created delegate works because
        /// delegate equality compares the target and the method.
        /// </summary>
        void RegisterCallbacks(bool register)
        {
            InitialScreen initialScreen = (InitialScreen)this.screens[(int)ScreenNames.InitialScreen];
            CompanyLogoScreen logoScreen = (CompanyLogoScreen)this.screens[(int)ScreenNames.CompanyLogoScreen];
            MainMenuScreen mainMenuScreen = (MainMenuScreen)this.screens[(int)ScreenNames.MainMenu];
            SelectTrackScreen selectTrackScreen = (SelectTrackScreen)this.screens[(int)ScreenNames.SelectTrackScreen];
            RaceConfigScreen raceConfigScreen = (RaceConfigScreen)this.screens[(int)ScreenNames.RaceConfigScreen];
            VehicleSelectionScreen vehicleSelectionScreen = (VehicleSelectionScreen)this.screens[(int)ScreenNames.VehicleSelectionScreen];
            OptionsScreen optionsScreen = (OptionsScreen)this.screens[(int)ScreenNames.OptionsScreen];

            SeasonMainScreen seasonMainScreen = (SeasonMainScreen)this.screens[(int)ScreenNames.SeasonMainScreen];
            SelectCarScreen selectCarScreen = (SelectCarScreen)this.screens[(int)ScreenNames.SelectCarScreen];
            BuyNewCarScreen buyNewCarScreen = (BuyNewCarScreen)this.screens[(int)ScreenNames.BuyNewCarScreen];
            SeasonSelectTrackScreen seasonSelectTrackScreen = (SeasonSelectTrackScreen)this.screens[(int)ScreenNames.SeasonSelectTrackScreen];
            CreditsScreen creditsScreen = (CreditsScreen)this.screens[(int)ScreenNames.CreditsScreen];

            if (register)
            {
                logoScreen.ScreenFinishedEvent += this.OnLogoScreenFinished;
                initialScreen.ScreenFinishedEvent += new ScreenEventDelegate(OnInitialScreenFinished);
                initialScreen.QuitGameEvent += this.OnQuitGame;
                mainMenuScreen.CareerModeSelectedEvent += new ScreenEventDelegate(OnCareerModeSelected);
                mainMenuScreen.SingleRaceSelectedEvent += new ScreenEventDelegate(OnSingleRaceSelected);
                mainMenuScreen.OptionsSelectedEvent += this.OnOptionsSelected;
                mainMenuScreen.CreditsSelectedEvent += this.OnCreditsSelected;
                mainMenuScreen.GoBackToInitialScreenEvent += this.OnMainMenuGoBackToInitialScreen;
                selectTrackScreen.TrackSelectedEvent += new ScreenEventDelegate(OnTrackSelected);
                selectTrackScreen.GoBackToMainMenuEvent += new ScreenEventDelegate(OnGoBackToMainMenu);
                raceConfigScreen.NextScreenEvent += new ScreenEventDelegate(OnRaceConfigFinished);
                // Going back from race config goes through OnSingleRaceSelected, which also resets
                // EventType to QuickRace.
                raceConfigScreen.GoBackEvent += new ScreenEventDelegate(OnSingleRaceSelected);
                vehicleSelectionScreen.AllPlayersReady += new ScreenEventDelegate(OnStartRace);
                // Going back from vehicle selection reuses OnTrackSelected, which returns to the
                // race config screen.
                vehicleSelectionScreen.GoBackEvent += new ScreenEventDelegate(OnTrackSelected);
                optionsScreen.GoBackEvent += new ScreenEventDelegate(OnGoBackToMainMenu);

                seasonMainScreen.GoBackToMainMenuEvent += new ScreenEventDelegate(OnGoBackToMainMenu);
                seasonMainScreen.SelectDifferentCarEvent += new ScreenEventDelegate(OnSelectCarScreen);
                seasonMainScreen.BuyNewCarEvent += new ScreenEventDelegate(OnBuyNewCarScreen);
                seasonMainScreen.GoToRaceScreenEvent += new ScreenEventDelegate(OnGoToRaceSelectScreen);
                selectCarScreen.GoBackToGarageEvent += new ScreenEventDelegate(OnCareerModeSelected);
                buyNewCarScreen.GoBackToGarageEvent += new ScreenEventDelegate(OnCareerModeSelected);
                seasonSelectTrackScreen.GoBackToSeasonMenuEvent += new ScreenEventDelegate(OnCareerModeSelected);
                seasonSelectTrackScreen.StartSeasonRaceEvent += new ScreenEventDelegate(OnStartSeasonModeRace);
                creditsScreen.GoBackToMenuEvent += new ScreenEventDelegate(OnGoBackToMainMenu);
            }
            else
            {
                logoScreen.ScreenFinishedEvent -= this.OnLogoScreenFinished;
                initialScreen.ScreenFinishedEvent -= new ScreenEventDelegate(OnInitialScreenFinished);
                initialScreen.QuitGameEvent -= this.OnQuitGame;
                mainMenuScreen.CareerModeSelectedEvent -= new ScreenEventDelegate(OnCareerModeSelected);
                mainMenuScreen.SingleRaceSelectedEvent -= new ScreenEventDelegate(OnSingleRaceSelected);
                mainMenuScreen.OptionsSelectedEvent -= this.OnOptionsSelected;
                mainMenuScreen.CreditsSelectedEvent -= this.OnCreditsSelected;
                mainMenuScreen.GoBackToInitialScreenEvent -= this.OnMainMenuGoBackToInitialScreen;
                selectTrackScreen.TrackSelectedEvent -= new ScreenEventDelegate(OnTrackSelected);
                selectTrackScreen.GoBackToMainMenuEvent -= new ScreenEventDelegate(OnGoBackToMainMenu);
                raceConfigScreen.NextScreenEvent -= new ScreenEventDelegate(OnRaceConfigFinished);
                raceConfigScreen.GoBackEvent -= new ScreenEventDelegate(OnSingleRaceSelected);
                vehicleSelectionScreen.AllPlayersReady -= new ScreenEventDelegate(OnStartRace);
                vehicleSelectionScreen.GoBackEvent -= new ScreenEventDelegate(OnTrackSelected);
                optionsScreen.GoBackEvent -= new ScreenEventDelegate(OnGoBackToMainMenu);

                seasonMainScreen.GoBackToMainMenuEvent -= new ScreenEventDelegate(OnGoBackToMainMenu);
                seasonMainScreen.SelectDifferentCarEvent -= new ScreenEventDelegate(OnSelectCarScreen);
                seasonMainScreen.BuyNewCarEvent -= new ScreenEventDelegate(OnBuyNewCarScreen);
                seasonMainScreen.GoToRaceScreenEvent -= new ScreenEventDelegate(OnGoToRaceSelectScreen);
                selectCarScreen.GoBackToGarageEvent -= new ScreenEventDelegate(OnCareerModeSelected);
                buyNewCarScreen.GoBackToGarageEvent -= new ScreenEventDelegate(OnCareerModeSelected);
                seasonSelectTrackScreen.GoBackToSeasonMenuEvent -= new ScreenEventDelegate(OnCareerModeSelected);
                seasonSelectTrackScreen.StartSeasonRaceEvent -= new ScreenEventDelegate(OnStartSeasonModeRace);
                creditsScreen.GoBackToMenuEvent -= new ScreenEventDelegate(OnGoBackToMainMenu);
            }
        }
        #endregion

        #region Other private methods on this state
        /// <summary>
        /// Missing music is not fatal: frontendSong stays null and PlayFrontendMusic then does
        /// nothing.
        /// </summary>
        private void LoadFrontendMusic()
        {
            try
            {
                this.frontendSong = Content.Load<Song>(@"Music/Composer_Jazz_menus-01");
            }
            catch (Exception e)
            {
                Log.WriteLine("Error loading frontend music (we just go on with no music):");
                Log.WriteLine(e.ToString());
                this.frontendSong = null;
            }
        }

        /// <summary>
        /// Stop comes before Play so the song restarts from the beginning on each activation. The
        /// volume is only set when a profile with options exists; MusicVolume is a percentage, so
        /// 75 becomes 0.75.
        /// </summary>
        private void PlayFrontendMusic()
        {
            if (this.frontendSong != null)
            {
                try
                {
                    MediaPlayer.IsRepeating = true;
                    MediaPlayer.Stop();
                    MediaPlayer.Play(this.frontendSong);
                    if (this.userProfile != null && this.userProfile.Options != null)
                    {
                        MediaPlayer.Volume = this.userProfile.Options.MusicVolume / 100.0f;
                    }
                }
                catch (Exception e)
                {
                    Log.WriteLine("Error trying to play frontend music:");
                    Log.WriteLine(e.ToString());
                }
            }
        }
        #endregion

        #region Event Handlers for Gamer Sign in and Sign out and CALLBACKS that deal with user controls and progression trhough screens
        /// <summary>
        /// Called when a signed in gamer is signed out. When this happens we should move the active screen to show
        /// the proper controller for the gamer that is still signed in. When there is no gamer, we show that controller
        /// - The game has no profile at all... the game will return to the sign in screen then - this should always
        /// be the case since the game can not be played without an active user.
        /// </summary>
        /// <param name="sender"> The object where the event was triggered. </param>
        /// <param name="args"> The signed out gamer</param>
        public void OnSignedOutGamer(object sender, SignedOutEventArgs args)
        {
            // If the user we loaded the profile for has signed out properly, we move to the opening screen to wait
            // for a user to press the button... in case it is controled by another user!
            if (this.userProfile != null && (int)this.userProfile.InputType == (int)args.Gamer.PlayerIndex)
            {
                if (this.activeScreen != this.screens[(int)ScreenNames.InitialScreen])
                {
                    this.ChangeScreen(this.screens[(int)ScreenNames.InitialScreen]);
                }
            }
            else
            {
                // Else the signed out user is not the one who was controling this interface. The active screen should be
                // one where we can change the user who is playing, in this case that is the vehicle selection screen.
                if (this.activeScreen == this.screens[(int)ScreenNames.VehicleSelectionScreen])
                {
                    VehicleSelectionScreen vss = (VehicleSelectionScreen)this.activeScreen;
                    vss.SignOutPlayer((InputType)args.Gamer.PlayerIndex);
                }
                // else... nothing has to be done since this sign out is producing no changes to this front end.
            }
        }

        public void OnLogoScreenFinished(object sender)
        {
            ChangeScreen(this.screens[(int)ScreenNames.InitialScreen]);
        }

        /// <summary>
        /// This method shows the main menu
        /// </summary>
        /// <param name="sender"></param>
        public void OnInitialScreenFinished(object sender)
        {
            // Get the profile for the user signed in.
            InitialScreen thisScreen = (InitialScreen)sender;
            // The profile loads before any screen or scene use. Every screen, the scene car
            // positions, the garage car focus and the volume below all depend on it.
            this.userProfile = MiniRaceSetupInfo.UserProfile.LoadUserProfile(
                thisScreen.StorageContainer, 
                thisScreen.SignedInUserName, 
                thisScreen.ActiveUserInputType);

            // Assign the user profile to all screens
            foreach (Screen scrn in this.screens)
            {
                // The as-cast skips any entry that is not a MiniRaceScreen instead of throwing.
                MiniRaceScreen mrScreen = scrn as MiniRaceScreen;
                if (mrScreen != null)
                {
                    mrScreen.UserProfile = this.userProfile;
                }
            }

            // Assign cars to positions in the scene
            frontEndScene.AssignCarPositions(this.UserProfile);

            // Select the car in the garage
            VehicleDesc activeCarInGarage = this.UserProfile.SeasonModeInfo.GarageInfo.SelectedCar;
            string carName = activeCarInGarage.Name;
            // ColorIndex must be a valid index into AvailableColorsToSelect, or this line throws.
            Color carColor = AvailableVehicles.AvailableColorsToSelect[activeCarInGarage.ColorIndex];
            frontEndScene.SetFocusedCar(carName, carColor);

            // Set the desired volume
            MediaPlayer.Volume = this.userProfile.Options.MusicVolume / 100.0f;

            // Show the main menu screen...            
            ChangeScreen(this.screens[(int)ScreenNames.MainMenu]);
        }

        public void OnMainMenuGoBackToInitialScreen(object sender)
        {
            ChangeScreen(this.screens[(int)ScreenNames.InitialScreen]);
        }

        /// <summary>
        /// This sets both flags, so the owner of this state sees it finish and then quits once the
        /// content is unloaded.
        /// </summary>
        public void OnQuitGame(object sender)
        {
            this.QuitWhenExit = true;
            this.stateFinished = true;

            if (this.userProfile != null)
            {
                this.userProfile.Update();
            }
        }

        public void OnCareerModeSelected(object sender)
        {
            // Should go to the menu for season mode!
            ChangeScreen(this.screens[(int)ScreenNames.SeasonMainScreen]);
        }

        public void OnSingleRaceSelected(object sender)
        {
            // Should go to the select track screen.
            raceSetupInfo.EventType = EventType.QuickRace;
            ChangeScreen(this.screens[(int)ScreenNames.SelectTrackScreen]);
        }

        public void OnOptionsSelected(object sender)
        {
            // User selected options... show ze options!
            ChangeScreen(this.screens[(int)ScreenNames.OptionsScreen]);
        }


        public void OnCreditsSelected(object sender)
        {
            // Show the credits screen
            ChangeScreen(this.screens[(int)ScreenNames.CreditsScreen]);
        }

        public void OnGoBackToMainMenu(object sender)
        {
            // Simply change to show the main menu
            ChangeScreen(this.screens[(int)ScreenNames.MainMenu]);
        }

        public void OnTrackSelected(object sender)
        {
            // Should go to the race config screen
            ChangeScreen(this.screens[(int)ScreenNames.RaceConfigScreen]);
        }

        public void OnRaceConfigFinished(object sender)
        {
            // NOTE: this is hardocoded here to pass to the next screen. This event is notified by the rct configuration
            // screen which sets the information into the race setup			
            ChangeScreen(this.screens[(int)ScreenNames.VehicleSelectionScreen]);
        }

        /// <summary>
        /// No screen change happens here. The owner reads StateFinished and loads the race using
        /// raceSetupInfo.
        /// </summary>
        public void OnStartRace(object sender)
        {
            // Now we should start the race... signal its time to do so so the main thread can load the race state!!!
            this.stateFinished = true;
        }

        public void OnGoToGarageScreen(object sender)
        {

        }

        public void OnGoToRaceSelectScreen(object sender)
        {
            ChangeScreen(this.screens[(int)ScreenNames.SeasonSelectTrackScreen]);
        }

        public void OnSelectCarScreen(object sender)
        {
            ChangeScreen(this.screens[(int)ScreenNames.SelectCarScreen]);
        }

        public void OnBuyNewCarScreen(object sender)
        {
            ChangeScreen(this.screens[(int)ScreenNames.BuyNewCarScreen]);
        }

        /// <summary>
        /// The screen is cleared to null so that nothing but the black clear renders while the race
        /// loads.
        /// </summary>
        public void OnStartSeasonModeRace(object sender)
        {
            // Signal we want to start a race
            this.stateFinished = true;

            // We want all players to see the loading screen, we don't want them to sse this screen, so nullify it.
            ChangeScreen(null);
        }
        #endregion
    }
}
