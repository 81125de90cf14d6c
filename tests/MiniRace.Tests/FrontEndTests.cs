/*
 * Drives the menu state through its screens with a simulated keyboard, then checks which screen it
 * reaches and what it leaves in the race setup or the user profile. xUnit builds a new instance
 * for each test, so each test starts from a freshly loaded and activated state. Each simulated
 * frame updates the input manager first, then the state, then renders. The active screen is read
 * from a private field by reflection. A unique profile name per instance lets Dispose find and
 * delete the profile and metrics files the test wrote.
 */
using System;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using MiniRaceFrontEnd;
using MiniRaceSetupInfo;
using Shared.Input;
using Xunit;

namespace MiniRace.Tests
{
    public class FrontEndTests : IDisposable
    {
        /// <summary>
        /// The same manager goes into the setup the state reads and is advanced by Frames, so key
        /// changes made through Keyboard reach the screens.
        /// </summary>
        InputManager input = new InputManager(new Rectangle(0, 0, 1280, 720));
        RaceSetupInfo setup;
        FrontEndState state;
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so the name is unique per test and
        /// can be used as the file name that ProfileFiles searches for.
        /// </summary>
        string profileName = "FrontEndTests" + Guid.NewGuid().ToString("N");
        /// <summary>
        /// Set one second early so the last-write-time check in DeleteProfile (&gt;= start) does
        /// not skip files written just after construction.
        /// </summary>
        DateTime start = DateTime.Now.AddSeconds(-1);

        // The menu state as MiniRaceStateMachine builds it from its default setup, activated once.
        public FrontEndTests()
        {
            var device = new GraphicsDevice(GraphicsAdapter.DefaultAdapter, GraphicsProfile.HiDef, new PresentationParameters());
            setup = new RaceSetupInfo
            {
                GraphicsQualitySetup = GraphicsSetUp.VeryHighQualitySetUp, Graphics = device, InputManager = input,
                EventType = EventType.QuickRace, TrackFilename = @"Content\Tracks\TeenBedroom\TeenBedroom.xml", TotalLaps = 3,
                PlayerInfos = new[] { new PlayerDesc { Name = "Player 0", IsHumanPlayer = true } }
            };
            // Set before the state exists; the first test expects the profile the title screen
            // creates to carry this name, and that is how Dispose finds it.
            InitialScreen.DefaultUserName = profileName;
            state = new FrontEndState(new ContentManager(null, "Content"), setup, new RaceResultsInfo());
            // Content is loaded before activation, which is the order the state is given here;
            // Activate gets no loading-progress manager.
            state.LoadContent();
            state.Activate(null);
        }

        public void Dispose()
        {
            // Keyboard is process-wide state, so a key left down by a failed test is released here
            // before the next test starts.
            Keyboard.SetPressedKeys();
            GameTests.DeleteProfile(profileName, start);
        }

        object Screen
        {
            // GetField returns null if the private field is renamed, and every use of Screen then
            // fails with a NullReferenceException.
            get { return typeof(FrontEndState).GetField("activeScreen", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(state); }
        }

        void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                // Input is updated before the state so a key set just before this frame is seen by
                // the screens in the same frame; the game time's total stays at zero.
                input.Update(1 / 60f);
                state.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 60.0)));
                state.Render(1 / 60f);
            }
        }

        // Each key is pressed for a frame, then released, and the state runs on for a few frames.
        void Press(params Keys[] keys)
        {
            // Several keys are tapped in order, four frames each: Press(Keys.Right, Keys.Enter)
            // runs 8 frames.
            foreach (Keys key in keys)
            {
                Keyboard.SetPressedKeys(key);
                Frames(1);
                Keyboard.SetPressedKeys();
                Frames(3);
            }
        }

        void ToMainMenu()
        {
            // Space is expected to skip the logo, so that Enter lands on the title screen and
            // opens the main menu.
            Press(Keys.Space, Keys.Enter);
        }

        [Fact]
        public void LogoThenInitialScreenThenEnterCreatesTheProfileAndOpensTheMainMenu()
        {
            // The logo is shown first; 250 frames of 1/60 s, about 4.2 s, must hand over to the
            // title screen with no key pressed.
            Assert.IsType<CompanyLogoScreen>(Screen);
            Frames(250);
            Assert.IsType<InitialScreen>(Screen);

            Press(Keys.Enter);

            Assert.IsType<MainMenuScreen>(Screen);
            Assert.Equal(profileName, state.UserProfile.Name);
            // Confirming with a key records the keyboard as the profile's input type.
            Assert.Equal(InputType.Keyboard, state.UserProfile.InputType);
            // At least one file named after the profile must exist under SavedGames once the main
            // menu opens.
            Assert.NotEmpty(GameTests.ProfileFiles(profileName));
        }

        [Fact]
        public void PadBOnTheTitleScreenAsksToQuitAndPadAStartsNoSignInBehindTheBox()
        {
            Frames(260);
            var title = Assert.IsType<InitialScreen>(Screen);
            var pad = new GamePadEventArgs { playerIndex = InputType.GamePadOne };

            // The handlers are called directly with a null sender. B opens the quit confirmation,
            // and A while the confirmation is up must not start anything behind it.
            title.OnGamePadBButtonReleased(null, pad);
            title.OnGamePadAButtonReleased(null, pad);
            Frames(3);

            // Still the same title screen object, and still waiting on the exit confirmation.
            Assert.Same(title, Screen);
            Assert.Equal(InitialScreen.ScreenState.ConfirmingExitToDashboard, title.State);
        }

        [Fact]
        public void SingleRaceWithTrackLapsAndAReadyPlayerEndsTheStateWithTheSetup()
        {
            ToMainMenu();
            Press(Keys.Right, Keys.Enter);       // Single race
            Press(Keys.Right, Keys.Enter);       // second track
            Assert.IsType<RaceConfigScreen>(Screen);
            Press(Keys.Right, Keys.Right);       // 5 laps
            Press(Keys.Down, Keys.Right);        // Medium
            Press(Keys.Down, Keys.Enter);        // Continue
            Assert.IsType<VehicleSelectionScreen>(Screen);
            Press(Keys.Right, Keys.Down);        // second car, second colour
            Assert.False(state.StateFinished);
            Press(Keys.Enter);                   // ready

            // Ready on the vehicle screen ends the state without asking to quit the game.
            Assert.True(state.StateFinished);
            Assert.False(state.QuitWhenExit);
            Assert.Equal(AvailableTracks.Tracks[1].TrackFilename, setup.TrackFilename);
            Assert.Equal(5, setup.TotalLaps);
            Assert.Equal(AIDifficulty.Medium, setup.AIDifficulty);
            Assert.Equal(SkillHelper.GetSkill(AIDifficulty.Medium), setup.InitialSkill);
            // One human plus AI cars up to 8 entries; the check below makes index 0 the only
            // human, so the other seven are AI.
            Assert.Equal(8, setup.PlayerInfos.Length);
            PlayerDesc human = setup.PlayerInfos[0];
            Assert.True(human.IsHumanPlayer);
            Assert.Equal(InputType.Keyboard, human.InputType);
            Assert.Equal(AvailableVehicles.GetListOfVehicles(ClassLimitation.AnyCar)[1].Name, human.Vehicle.Name);
            Assert.Equal(1, human.Vehicle.ColorIndex);
            Assert.All(setup.PlayerInfos, p => Assert.Equal(p == human, p.IsHumanPlayer));
        }

        [Fact]
        public void RaceWithoutAIHasOnlyTheHumansAndEscapeGoesBackToTheTracks()
        {
            ToMainMenu();
            // Main menu to Single race, then the first track opens the race configuration; Escape
            // must return to track selection.
            Press(Keys.Right, Keys.Enter, Keys.Enter);
            Press(Keys.Escape);
            Assert.IsType<SelectTrackScreen>(Screen);
            // Enter picks the first track again, Down reaches difficulty, three Rights step to No
            // AI (one Right gives Medium above), Down reaches Continue, then Continue and ready.
            Press(Keys.Enter, Keys.Down, Keys.Right, Keys.Right, Keys.Right, Keys.Down, Keys.Enter, Keys.Enter);

            Assert.True(state.StateFinished);
            Assert.Equal(AIDifficulty.NoAI, setup.AIDifficulty);
            // With no AI, only the human's entry is left.
            Assert.Single(setup.PlayerInfos);
        }

        [Fact]
        public void OptionsChangeTheMusicVolumeAndGoBackSavesItInTheProfileLoadedOnTheNextEnter()
        {
            ToMainMenu();
            // The third main-menu item opens Options.
            Press(Keys.Right, Keys.Right, Keys.Enter);
            Assert.IsType<OptionsScreen>(Screen);
            Press(Keys.Down, Keys.Left);

            // The player volume is on a 0 to 1 scale, while the profile keeps 0 to 100: 0.9 here,
            // 90 at the end.
            Assert.Equal(0.9f, MediaPlayer.Volume, 3);
            Press(Keys.Down, Keys.Down, Keys.Down, Keys.Enter);

            Assert.IsType<MainMenuScreen>(Screen);
            // Kept so the test can tell that the next Enter loads a new profile object rather than
            // reusing this one.
            UserProfile before = state.UserProfile;
            Press(Keys.Escape);
            Assert.IsType<InitialScreen>(Screen);
            Press(Keys.Enter);

            // A new object holding 90 shows that the value went through the saved profile.
            Assert.NotSame(before, state.UserProfile);
            Assert.Equal(90f, state.UserProfile.Options.MusicVolume);
        }

        [Fact]
        public void CreditsReturnToTheMainMenu()
        {
            ToMainMenu();
            // The fourth main-menu item opens the credits.
            Press(Keys.Right, Keys.Right, Keys.Right, Keys.Enter);
            Assert.IsType<CreditsScreen>(Screen);
            Press(Keys.Space);
            Assert.IsType<MainMenuScreen>(Screen);
        }

        [Theory]
        [InlineData(0, true)]
        [InlineData(1, false)]
        public void CareerModeBuysACarOnlyWithEnoughMoney(int missing, bool bought)
        {
            ToMainMenu();
            VehicleDesc car = AvailableVehicles.GetListOfVehicles(ClassLimitation.AnyCar)[1];
            SeasonModeInfo season = state.UserProfile.SeasonModeInfo;
            // Set before entering career mode. With missing 0 the money is exactly the price; with
            // missing 1 it is one short.
            season.Money = car.Price - missing;
            Press(Keys.Enter);                          // Career mode
            Press(Keys.Right, Keys.Right, Keys.Enter);  // Buy New Car
            Assert.IsType<BuyNewCarScreen>(Screen);
            Press(Keys.Enter, Keys.Enter);              // Buy Car, Yes

            Assert.Equal(bought, season.GarageInfo.OwnedCars.Exists(c => c.Name == car.Name));
            // The profile starts with one owned car, so a purchase makes it 2.
            Assert.Equal(bought ? 2 : 1, season.GarageInfo.OwnedCars.Count);
            // A purchase spends exactly the price and leaves 0. A refused purchase leaves the
            // money untouched and stays on the shop screen.
            Assert.Equal(bought ? 0 : car.Price - missing, season.Money);
            Assert.IsType(bought ? typeof(SeasonMainScreen) : typeof(BuyNewCarScreen), Screen);
        }

        [Fact]
        public void EscapeThenOkOnTheInitialScreenQuits()
        {
            // Space skips the logo, and the 20 frames let the title screen settle before Escape
            // opens the quit box.
            Press(Keys.Space);
            Frames(20);
            Press(Keys.Escape);
            Assert.False(state.StateFinished);
            // Enter confirms the box, which must end the state and ask the game to quit.
            Press(Keys.Enter);

            Assert.True(state.StateFinished);
            Assert.True(state.QuitWhenExit);
        }
    }
}
