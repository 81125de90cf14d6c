/*
 * Runs the whole game inside its real Run loop and performs each test from the game's first
 * Update. From there the test drives frames itself through base.Update and Draw, so the whole
 * scenario happens inside that one outer Update, and Exit then ends Run. Keys are simulated
 * through Keyboard, and the private state machine is read by reflection: state 0 is the race and
 * state 1 is the front end. Run records a start time and, in a finally block, deletes the profile,
 * the newer metrics files and the emptied SavedGames folders, whether or not the test passed. The
 * front-end tests reuse the profile helpers.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MiniRaceFrontEnd;
using MiniRaceSetupInfo;
using Shared.Input;
using Xunit;
using MiniRaceState = MiniRaceGame.MiniRaceState;

namespace MiniRace.Tests
{
    public class GameTests
    {
        // The game as Program starts it; its first Update runs the test's frames and then exits.
        internal class Game : MiniRaceGame
        {
            /// <summary>
            /// Set by Run before game.Run and taken by the first Update.
            /// </summary>
            public Action Body;
            /// <summary>
            /// Game time added up frame by frame, 1/60 s each, so 60 frames make one second.
            /// </summary>
            TimeSpan total;
            /// <summary>
            /// Static, so every Game in one test process uses this name; the tests run one at a
            /// time and each Run deletes the profile when it ends.
            /// </summary>
            public static readonly string User = "GameTests" + Guid.NewGuid().ToString("N");

            public Game(bool loop) : base(GraphicsSetUp.VeryHighQualitySetUp, User, loop)
            {
            }

            public MiniRaceStateMachine Machine
            {
                // Goes through a private field of the base class; if the field is renamed,
                // GetField returns null and every use fails.
                get { return (MiniRaceStateMachine)typeof(MiniRaceGame).GetField("stateMachine", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this); }
            }

            public MiniRaceState Race { get { return (MiniRaceState)Machine.GetState(0); } }
            public FrontEndState Menu { get { return (FrontEndState)Machine.GetState(1); } }

            protected override void Update(GameTime gameTime)
            {
                // Body is cleared before it runs, so if the loop calls Update again before Exit
                // takes effect, that call only calls Exit again.
                Action body = Body;
                Body = null;
                body?.Invoke();
                Exit();
            }

            public void Frames(int count)
            {
                for (int i = 0; i < count; i++)
                {
                    total += TimeSpan.FromSeconds(1 / 60.0);
                    GameTime time = new GameTime(total, TimeSpan.FromSeconds(1 / 60.0));
                    // base.Update skips this override, so the nested frames run the game without
                    // re-entering the body.
                    base.Update(time);
                    BeginDraw();
                    Draw(time);
                    EndDraw();
                }
            }

            // A chord is held for a frame, then released, as the game window would report it.
            public void Chord(params Keys[] chord)
            {
                Keyboard.SetPressedKeys(chord);
                Frames(1);
                Keyboard.SetPressedKeys();
                Frames(3);
            }

            public void Press(params Keys[] keys)
            {
                foreach (Keys key in keys)
                {
                    Chord(key);
                }
            }

            public void Until(Func<bool> done, int frames = 2000)
            {
                // done is checked before every frame, so a condition that already holds costs no
                // frame. The default limit of 2000 frames is about 33 s of game time.
                for (int i = 0; !done(); i++)
                {
                    Assert.True(i < frames, "timed out");
                    Frames(1);
                }
            }

            // From the logo through the title screen to the main menu.
            public void ToMainMenu()
            {
                Press(Keys.Space, Keys.Enter);
            }

            // Waits out the loading screen, skips the pre-race info and the countdown.
            public void StartRace()
            {
                // The race state must be active and loaded before Enter, or the key would go to
                // the loading screen.
                Until(() => Machine.ActiveState == Race && Race.ContentReady);
                Press(Keys.Enter);
                Until(() => Race.MiniRace.RaceState == PlayerLogic.RaceState.Race);
            }

            // A single race on the first track; the keys change the race settings from their first row.
            public void StartSingleRace(params Keys[] settings)
            {
                ToMainMenu();
                // Right and Enter pick Single race, and the next Enter takes the first track,
                // which already has focus; the settings keys then start on the laps row.
                Press(Keys.Right, Keys.Enter, Keys.Enter);  // Single race, first track
                Press(settings);
                Press(Keys.Enter, Keys.Enter);  // Continue, ready
                StartRace();
            }

            public PlayerLogic.Player Player(int index)
            {
                // Index 0 is the human in menu-started races but the AI in loop mode, as the loop
                // test uses it.
                return Race.MiniRace.PlayerManager.GetPlayer(index);
            }
        }

        /// <summary>
        /// The same folder the storage stub builds its containers under.
        /// </summary>
        internal static readonly string SavedGames = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "SavedGames");

        // The user's profile as saved in the storage container the game opened.
        internal static string[] ProfileFiles(string user)
        {
            // Searches every subfolder, because the profile sits in a container folder below
            // SavedGames; returns an empty list if SavedGames does not exist.
            return Directory.Exists(SavedGames) ? Directory.GetFiles(SavedGames, user + ".xml", SearchOption.AllDirectories) : new string[0];
        }

        // Deletes the folder when nothing is left in it, then SavedGames in the same way.
        internal static void DeleteIfEmpty(string folder)
        {
            foreach (string path in new[] { folder, Path.GetDirectoryName(folder) })
            {
                // A folder that still holds any file or subfolder is kept.
                if (Directory.Exists(path) && Directory.GetFileSystemEntries(path).Length == 0)
                {
                    Directory.Delete(path);
                }
            }
        }

        // The user's profile and the metrics files written beside it since the start go, and so do
        // the folders left empty: the container is opened before anything is written to it.
        internal static void DeleteProfile(string user, DateTime start)
        {
            foreach (string file in ProfileFiles(user))
            {
                // The metrics folder sits beside the profile file in the same container.
                string metrics = Path.Combine(Path.GetDirectoryName(file), "Metrics");
                File.Delete(file);
                foreach (string log in Directory.Exists(metrics) ? Directory.GetFiles(metrics) : new string[0])
                {
                    // Only logs written since this run started are deleted; older ones are kept.
                    if (File.GetLastWriteTime(log) >= start)
                    {
                        File.Delete(log);
                    }
                }
            }
            // A recursive listing only reaches a child after its parent, so reversing it tries
            // deeper folders first, and a parent emptied by deleting its child can be deleted too.
            foreach (string folder in Directory.Exists(SavedGames) ? Directory.GetDirectories(SavedGames, "*", SearchOption.AllDirectories).Reverse() : new string[0])
            {
                DeleteIfEmpty(folder);
            }
        }

        internal static void Run(bool loop, Action<Game> body)
        {
            // One second early, for the same margin as the front-end tests' start time.
            DateTime start = DateTime.Now.AddSeconds(-1);
            using (Game game = new Game(loop))
            {
                game.Body = () => body(game);
                try
                {
                    game.Run();
                }
                finally
                {
                    // Runs on success and on failure alike: releases the keys and removes this
                    // run's profile files.
                    Keyboard.SetPressedKeys();
                    DeleteProfile(Game.User, start);
                }
            }
        }

        [Fact]
        public void CareerRaceWonByTheLoneHumanTimesTheAIBehindAndGoesBackToTheFrontEndWithPointsMoneyAndMetricsSaved()
        {
            Run(false, game =>
            {
                game.ToMainMenu();
                // Three Enters go to career mode, then to the race, then start it, each on the
                // item that already has focus.
                game.Press(Keys.Enter, Keys.Enter, Keys.Enter);  // Career mode, Go To Race, Start Race
                game.StartRace();
                DriveAllLaps(game);
                PlayerLogic.Player human = game.Player(0);
                int place = human.LeaderboardPosition;
                // The lone human's finish ends the race: each AI is given a time behind.
                Assert.Equal(0, place);
                // Range(1, n - 1) covers every player but index 0; for 8 players that is indices 1
                // to 7.
                Assert.All(Enumerable.Range(1, game.Race.RaceSetupInfo.NumberOfPlayers - 1).Select(game.Player),
                    ai => Assert.True(ai.RaceFinished && ai.Stats.RaceTime > human.Stats.RaceTime));
                // A fresh start time, so only metrics written while leaving the race count below.
                DateTime start = DateTime.Now.AddSeconds(-1);
                game.Press(Keys.Escape);
                game.Until(() => game.Machine.ActiveState == game.Menu && game.Menu.ContentReady);

                Assert.Equal(EQuitRaceReason.RaceFinished, game.Race.RaceResults.QuitReason);
                Assert.Equal(place, game.Race.RaceResults.PlayerFinishingPos);
                // The profile is read back from disk, not from memory, to check what was saved.
                string profileFile = ProfileFiles(Game.User).Single();
                SeasonModeInfo saved = Shared.Utils.GenericIO<UserProfile>.Load(profileFile).SeasonModeInfo;
                Assert.Equal(1, saved.CurrentWeek);
                // The career race is expected to pay Class C points and money for this place.
                Assert.Equal(SeasonModeInfo.PointsPerPosition(ClassLimitation.ClassC, place), saved.Points);
                Assert.Equal(SeasonModeInfo.MoneyPerPosition(ClassLimitation.ClassC, place), saved.Money);
                Assert.Contains(Directory.GetFiles(Path.Combine(Path.GetDirectoryName(profileFile), "Metrics")), f => File.GetLastWriteTime(f) >= start);
            });
        }

        [Fact]
        public void LoopModeAIRacesItsLapsOnTheRoadAndTheLoopInfoFileKeepsThemBeforeTheNextRace()
        {
            Run(true, game =>
            {
                // No menu is navigated: in loop mode the game is expected to go straight to a
                // race.
                game.StartRace();
                LoopTracks loop = game.Race.RaceSetupInfo.LoopingTracks;
                global::MiniRaceGame.MiniRace first = game.Race.MiniRace;
                string firstCar = game.Race.RaceSetupInfo.PlayerInfos[0].Vehicle.Name;
                PlayerLogic.Player ai = game.Player(0);
                DateTime start = DateTime.Now.AddSeconds(-1);
                int frames = 0, onRoad = 0;
                game.Until(() =>
                {
                    frames++;
                    // A track coordinate U between 0 and 1 is counted as a frame on the road.
                    if (ai.TrackPoint.U >= 0f && ai.TrackPoint.U <= 1f)
                        onRoad++;
                    return ai.RaceFinished;
                }, 300 * 60);

                Assert.Equal(2, ai.CurrentLap);
                Assert.Equal(2, ai.Stats.LapTimes.Count);
                Assert.All(ai.Stats.LapTimes, t => Assert.InRange(t, 20f, 120f));
                // The race time must equal the sum of the lap times to 2 decimal places.
                Assert.Equal(ai.Stats.RaceTime, ai.Stats.LapTimes.Sum(), 2);
                // More than 80 percent of the frames must be on the road; for 10000 frames that
                // means more than 8000.
                Assert.True(onRoad > 0.8f * frames, onRoad + " of " + frames + " frames on the road");

                // A new race object shows that the next iteration has loaded.
                game.Until(() => game.Race.ContentReady && game.Race.MiniRace != first);

                Assert.Equal(loop.Iterations[1].vehicle, game.Race.RaceSetupInfo.PlayerInfos[0].Vehicle.Name);
                Assert.NotEqual(firstCar, game.Race.RaceSetupInfo.PlayerInfos[0].Vehicle.Name);
                string file = Array.Find(Directory.GetFiles(".", "LoopInfo_0_*.txt"), f => File.GetLastWriteTime(f) >= start);
                Assert.NotNull(file);
                string[] rows = File.ReadAllLines(file);
                // The file is deleted before the row checks, so a failing assertion does not leave
                // it behind.
                File.Delete(file);
                // One row more than there are iterations.
                Assert.Equal(loop.Iterations.Count + 1, rows.Length);
                // The first iteration's row must be the track, the car, the fixed fields shown and
                // the race time, joined by tabs, followed by every lap time.
                Assert.Equal(string.Join("\t", new[] { loop.Iterations[0].track, firstCar, "0", ai.Stats.RaceTime.ToString(), "2" }
                    .Concat(ai.Stats.LapTimes.Select(t => t.ToString()))), rows[1]);
            });
        }

        // Each chord completes a lap of player 0, the first one crossing the start line.
        static void DriveAllLaps(Game game)
        {
            // Runs TotalLaps + 1 times, because the first chord only crosses the start line; 3
            // laps take 4 chords.
            for (int lap = 0; lap <= game.Race.RaceSetupInfo.TotalLaps; lap++)
            {
                game.Chord(Keys.LeftControl, Keys.LeftShift, Keys.L);
            }
            game.Until(() => game.Race.MiniRace.RaceState == PlayerLogic.RaceState.RaceFinished);
        }

        [Fact]
        public void SingleRacePausesRestartsWithSpaceAndIsLeftWithEscapeWithThePlaceRecordedEvenWithoutAProfile()
        {
            Run(false, game =>
            {
                // Down to the difficulty row, three Rights to No AI, and Down to Continue.
                game.StartSingleRace(Keys.Down, Keys.Right, Keys.Right, Keys.Right, Keys.Down);  // No AI

                // Two taps of the pad's up move the pause menu's focus away and back, so Enter resumes.
                game.Press(Keys.Escape);
                // The pause menu is private to the HUD and is reached by reflection; if the field
                // is renamed, GetField returns null and the test fails here.
                object pause = typeof(global::MiniRaceGame.RaceHud)
                    .GetField("pauseMenuScreen", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game.Race.MiniRace.RaceHud);
                Action<bool> pad = dPadUp => pause.GetType().GetMethod("OnGamePadUpdateEvent")
                    .Invoke(pause, new object[] { null, new GamePadEventArgs { inputType = InputType.Keyboard, timeElapsed = 0.1f, DPadUp = dPadUp } });
                pad(true);
                pad(false);
                // The false between the two trues releases the d-pad, so the third call counts as
                // a second tap.
                pad(true);
                game.Press(Keys.Enter);
                Assert.False(game.Race.MiniRace.RaceHud.Paused);

                DriveAllLaps(game);
                global::MiniRaceGame.MiniRace first = game.Race.MiniRace;
                // Space after the finish restarts, and the wait ends when a new race object
                // replaces the first.
                game.Press(Keys.Space);
                game.Until(() => game.Race.MiniRace != first);
                game.StartRace();

                // Saving and the metrics allow leaving a race with no profile.
                game.Race.RaceSetupInfo.UserProfile = null;
                DriveAllLaps(game);
                game.Press(Keys.Escape);
                game.Until(() => game.Machine.ActiveState == game.Menu && game.Menu.ContentReady);

                Assert.Equal(EQuitRaceReason.RaceFinished, game.Race.RaceResults.QuitReason);
                // The lone human finishes first, which is place 0.
                Assert.Equal(0, game.Race.RaceResults.PlayerFinishingPos);
            });
        }

        [Fact]
        public void ForceFinishKeyEndsASingleRaceInTheChosenPlace()
        {
            Run(false, game =>
            {
                // Two Downs skip the laps and difficulty rows and leave focus on Continue, so the
                // defaults are kept.
                game.StartSingleRace(Keys.Down, Keys.Down);
                // D3 asks for third place, which is recorded zero-based as 2 below.
                game.Chord(Keys.LeftControl, Keys.LeftAlt, Keys.LeftShift, Keys.D3);
                game.Until(() => game.Machine.ActiveState == game.Menu && game.Menu.ContentReady);

                Assert.Equal(EQuitRaceReason.RaceFinished, game.Race.RaceResults.QuitReason);
                Assert.Equal(2, game.Race.RaceResults.PlayerFinishingPos);
                // A single race must not count as a season race.
                Assert.False(game.Race.RaceResults.SeasonModeRace);
            });
        }
    }
}
