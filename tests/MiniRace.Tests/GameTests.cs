using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MiniRaceFrontEnd;
using MiniRaceSetupInfo;
using Xunit;
using MiniRaceState = MiniRaceGame.MiniRaceState;

namespace MiniRace.Tests
{
    public class GameTests
    {
        // The game as Program starts it; its first Update runs the test's frames and then exits.
        class Game : MiniRaceGame
        {
            public Action Body;
            TimeSpan total;
            public static readonly string User = "GameTests" + Guid.NewGuid().ToString("N");

            public Game(bool loop) : base(GraphicsSetUp.VeryHighQualitySetUp, User, loop)
            {
            }

            public MiniRaceStateMachine Machine
            {
                get { return (MiniRaceStateMachine)typeof(MiniRaceGame).GetField("stateMachine", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this); }
            }

            public MiniRaceState Race { get { return (MiniRaceState)Machine.GetState(0); } }
            public FrontEndState Menu { get { return (FrontEndState)Machine.GetState(1); } }

            protected override void Update(GameTime gameTime)
            {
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

            public void Until(Func<bool> done)
            {
                for (int i = 0; !done(); i++)
                {
                    Assert.True(i < 2000, "timed out");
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
                Until(() => Machine.ActiveState == Race && Race.ContentReady);
                Press(Keys.Enter);
                Until(() => Race.MiniRace.RaceState == PlayerLogic.RaceState.Race);
            }
        }

        // The profile as saved in the storage container the game opened.
        static string[] ProfileFiles()
        {
            string savedGames = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "SavedGames");
            return Directory.GetFiles(savedGames, Game.User + ".xml", SearchOption.AllDirectories);
        }

        static void Run(bool loop, Action<Game> body)
        {
            using (Game game = new Game(loop))
            {
                game.Body = () => body(game);
                try
                {
                    game.Run();
                }
                finally
                {
                    Keyboard.SetPressedKeys();
                    foreach (string file in ProfileFiles())
                    {
                        File.Delete(file);
                    }
                }
            }
        }

        [Fact]
        public void CareerRaceDrivenToTheFinishGoesBackToTheFrontEndWithPointsMoneyAndMetricsSaved()
        {
            Run(false, game =>
            {
                game.ToMainMenu();
                game.Press(Keys.Enter, Keys.Enter, Keys.Enter);  // Career mode, Go To Race, Start Race
                game.StartRace();
                for (int lap = 0; lap <= game.Race.RaceSetupInfo.TotalLaps; lap++)
                {
                    game.Chord(Keys.LeftControl, Keys.LeftShift, Keys.L);
                }
                game.Until(() => game.Race.MiniRace.RaceState == PlayerLogic.RaceState.RaceFinished);
                int place = game.Race.MiniRace.PlayerManager.GetPlayer(0).LeaderboardPosition;
                DateTime start = DateTime.Now.AddSeconds(-1);
                game.Press(Keys.Escape);
                game.Until(() => game.Machine.ActiveState == game.Menu && game.Menu.ContentReady);

                Assert.Equal(EQuitRaceReason.RaceFinished, game.Race.RaceResults.QuitReason);
                Assert.Equal(place, game.Race.RaceResults.PlayerFinishingPos);
                string profileFile = ProfileFiles().Single();
                SeasonModeInfo saved = Shared.Utils.GenericIO<UserProfile>.Load(profileFile).SeasonModeInfo;
                Assert.Equal(1, saved.CurrentWeek);
                Assert.Equal(SeasonModeInfo.PointsPerPosition(ClassLimitation.ClassC, place), saved.Points);
                Assert.Equal(SeasonModeInfo.MoneyPerPosition(ClassLimitation.ClassC, place), saved.Money);
                Assert.Contains(Directory.GetFiles(Path.Combine(Path.GetDirectoryName(profileFile), "Metrics")), f => File.GetLastWriteTime(f) >= start);
            });
        }

        [Fact]
        public void LoopModeWritesItsLoopInfoFileAfterEachRaceAndPreparesTheNext()
        {
            Run(true, game =>
            {
                game.StartRace();
                LoopTracks loop = game.Race.RaceSetupInfo.LoopingTracks;
                global::MiniRaceGame.MiniRace first = game.Race.MiniRace;
                string firstCar = game.Race.RaceSetupInfo.PlayerInfos[0].Vehicle.Name;
                DateTime start = DateTime.Now.AddSeconds(-1);
                for (int lap = 0; lap <= game.Race.RaceSetupInfo.TotalLaps; lap++)
                {
                    game.Chord(Keys.LeftControl, Keys.LeftShift, Keys.L);
                }
                game.Until(() => game.Race.ContentReady && game.Race.MiniRace != first);

                Assert.Equal(loop.Iterations[1].vehicle, game.Race.RaceSetupInfo.PlayerInfos[0].Vehicle.Name);
                Assert.NotEqual(firstCar, game.Race.RaceSetupInfo.PlayerInfos[0].Vehicle.Name);
                string file = Array.Find(Directory.GetFiles(".", "LoopInfo_0_*.txt"), f => File.GetLastWriteTime(f) >= start);
                Assert.NotNull(file);
                string[] rows = File.ReadAllLines(file);
                File.Delete(file);
                Assert.Equal(loop.Iterations.Count + 1, rows.Length);
                Assert.Equal(5 + 2, rows[1].Split('\t').Length);
                Assert.StartsWith(loop.Iterations[0].track + "\t" + firstCar + "\t", rows[1]);
            });
        }

        [Fact]
        public void ForceFinishKeyEndsASingleRaceInTheChosenPlace()
        {
            Run(false, game =>
            {
                game.ToMainMenu();
                game.Press(Keys.Right, Keys.Enter, Keys.Enter);  // Single race, first track
                game.Press(Keys.Down, Keys.Down, Keys.Enter, Keys.Enter);  // Continue, ready
                game.StartRace();
                game.Chord(Keys.LeftControl, Keys.LeftAlt, Keys.LeftShift, Keys.D3);
                game.Until(() => game.Machine.ActiveState == game.Menu && game.Menu.ContentReady);

                Assert.Equal(EQuitRaceReason.RaceFinished, game.Race.RaceResults.QuitReason);
                Assert.Equal(2, game.Race.RaceResults.PlayerFinishingPos);
                Assert.False(game.Race.RaceResults.SeasonModeRace);
            });
        }
    }
}
