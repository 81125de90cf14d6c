using System;
using System.Linq;
using AI;
using JigLibX.Physics;
using Metrics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using MiniRaceSetupInfo;
using PlayerLogic;
using Shared.Input;
using Shared.LiveParamsEditor;
using Sound;
using TrackLogic;
using Xunit;

namespace MiniRace.Tests
{
    public class RaceLogicTests
    {
        // The race parts joined as MiniRace joins them, updated in its order at 1/60 s.
        class Race
        {
            const float Dt = 1.0f / 60.0f;
            public RaceSetupInfo Setup = new RaceSetupInfo();
            public PhysicsSystem Physics = new PhysicsSystem();
            public AIManager AI;
            public PlayerInput.PlayerInputManager Inputs;
            public PlayerManager Manager;
            public RespotManager Respot;
            Track track;
            AIManagerInput aiIn;
            AIManagerOutput aiOut;

            public Race(int laps, params bool[] humans)
            {
                MetricsManager.Create();
                LiveEditorInGameManager.Create();
                SoundManager.Create();
                var content = new ContentManager(null, "Content");
                SoundManager.Instance.LoadContent(content);
                Physics.CollisionSystem = new JigLibX.Collision.CollisionSystemSAP();
                Setup.TrackFilename = @"Content\Tracks\TeenBedroom\TeenBedroom.xml";
                Setup.TotalLaps = laps;
                Setup.UserProfile = new UserProfile("Test");
                Setup.PlayerInfos = humans.Select(h => new PlayerDesc { IsHumanPlayer = h, InputType = InputType.Keyboard }).ToArray();
                aiIn = new AIManagerInput(Setup);
                aiOut = new AIManagerOutput(Setup);
                AI = new AIManager(Setup, aiIn, aiOut);
                Inputs = new PlayerInput.PlayerInputManager(Setup, AI);
                track = new Track(Setup);
                Assert.True(track.LoadContent(content));
                Manager = new PlayerManager(Setup, Inputs, track.TrackLogic);
                Assert.True(Manager.LoadContent(content));
                Respot = new RespotManager(track, Setup);
                AI.LoadConfig();
                Manager.SkipToCountdown();
            }

            public Player this[int i] { get { return Manager.Players[i]; } }

            public void Step()
            {
                int n = Setup.NumberOfPlayers;
                track.Update(Dt);
                Inputs.Update(Dt, Enumerable.Range(0, n).Select(i => (Manager.RaceState == RaceState.Race || Manager.RaceState == RaceState.RaceFinished) && !this[i].RaceFinished).ToArray());
                Respot.Input.deltaTime = Dt;
                aiIn.deltaTime = Dt;
                for (int i = 0; i < n; i++)
                {
                    Respot.Input.playerInput[i].trackPos = this[i].TrackPoint;
                    Respot.Input.playerInput[i].pos = this[i].Position;
                    Respot.Input.playerInput[i].orientation = this[i].Orientation;
                    Respot.Input.playerInput[i].throttle = Inputs.GetPlayerInput(i).Throttle;
                    Respot.Input.playerInput[i].brake = Inputs.GetPlayerInput(i).FootBrake;
                }
                Respot.Update();
                for (int i = 0; i < n; i++)
                {
                    aiIn.playerInputs[i].position = this[i].Position;
                    aiIn.playerInputs[i].orientation = this[i].Orientation;
                    aiIn.playerInputs[i].posInTrack = this[i].TrackPoint;
                    aiIn.playerInputs[i].velocity = this[i].Vehicle.Car.Velocity;
                    aiIn.playerInputs[i].skill = Setup.InitialSkill;
                }
                AI.Update(aiIn, aiOut);
                Manager.Input.deltaTime = Dt;
                for (int i = 0; i < n; i++)
                {
                    Manager.Input.playerInput[i].mustRespot = Respot.Output.playerOutput[i].mustRespot;
                    Manager.Input.playerInput[i].respotPos = Respot.Output.playerOutput[i].respotPos;
                    Manager.Input.playerInput[i].playerInput = Inputs.GetPlayerInput(i);
                }
                Manager.Update();
                if (Manager.RaceState != RaceState.Countdown)
                    Physics.Integrate(Dt);
            }

            // Steps until done holds or the time runs out; says whether done held.
            public bool Run(float seconds, Func<bool> done)
            {
                for (int i = 0; i < seconds * 60; i++)
                {
                    Step();
                    if (done())
                        return true;
                }
                return false;
            }
        }

        [Fact]
        public void AICarFollowsTheRacingLineAndFinishesAfterTheRaceLaps()
        {
            var race = new Race(2, false);
            Player ai = race[0];
            int steps = 0, onRoad = 0;

            bool finished = race.Run(300, () =>
            {
                steps++;
                if (ai.TrackPoint.U >= 0f && ai.TrackPoint.U <= 1f)
                    onRoad++;
                return ai.RaceFinished;
            });

            Assert.True(finished);
            Assert.Equal(RaceState.RaceFinished, race.Manager.RaceState);
            Assert.Equal(2, ai.CurrentLap);
            Assert.Equal(2, ai.Stats.LapTimes.Count);
            Assert.All(ai.Stats.LapTimes, t => Assert.InRange(t, 20f, 120f));
            Assert.Equal(ai.Stats.RaceTime, ai.Stats.LapTimes.Sum(), 2);
            Assert.True(onRoad > 0.9f * steps, onRoad + " of " + steps + " steps on the road");
        }

        [Fact]
        public void LeaderboardPutsTheFurtherPlayerFirst()
        {
            // Player 0 is a human who presses nothing; player 1 is AI.
            var race = new Race(3, true, false);
            Keyboard.SetPressedKeys();

            Assert.True(race.Run(20, () => race[1].ProgressInRace > 0.05f));
            race.Run(0.2f, () => false);

            Assert.Equal(0, race[1].LeaderboardPosition);
            Assert.Equal(1, race[0].LeaderboardPosition);
        }

        [Fact]
        public void LoneHumanFinishingEndsTheRaceAndTimesTheAIBehind()
        {
            var race = new Race(1, true, false);
            Keyboard.SetPressedKeys();
            race.Run(8, () => false);

            // As the debug lap key does: the human's start crossing, then the finish.
            race[0].IncreaseLapCount(false);
            race[0].IncreaseLapCount(false);
            race.Run(0.2f, () => false);

            Assert.Equal(RaceState.RaceFinished, race.Manager.RaceState);
            Assert.True(race[1].RaceFinished);
            Assert.Single(race[1].Stats.LapTimes);
            Assert.True(race[1].Stats.RaceTime > race[0].Stats.RaceTime + 10f);
            Assert.Equal(0, race[0].LeaderboardPosition);
            Assert.Equal(1, race[1].LeaderboardPosition);
        }

        [Fact]
        public void CarLeftOffTheTrackIsRespottedOntoIt()
        {
            var race = new Race(3, true);
            Keyboard.SetPressedKeys();
            race.Run(4, () => false);
            // 40 m inside the oval from the start straight, whose half width is 10 m.
            race[0].SetPosition(new Vector3(40, 0, -100));
            Assert.True(race[0].TrackPoint.U > 1.01f || race[0].TrackPoint.U < -0.01f);

            Assert.True(race.Run(7, () => race.Respot.Output.playerOutput[0].mustRespot));
            race.Step();

            TrackPoint pt = race[0].TrackPoint;
            Assert.NotNull(pt.Link);
            Assert.InRange(pt.U, 0f, 1f);
            Assert.InRange(pt.V, 0f, 1f);
        }

        [Fact]
        public void HumanCarFollowsTheArrowKeys()
        {
            var race = new Race(3, true);
            Keyboard.SetPressedKeys(Keys.Up);
            race.Run(4, () => race.Manager.RaceState == RaceState.Race);
            Vector3 start = race[0].Position;

            race.Run(2, () => false);
            Assert.Equal(1f, race[0].Vehicle.Car.Throttle);
            Assert.Equal(0f, race[0].Vehicle.Car.DestSteer);
            Assert.True(race[0].Position.X - start.X > 5f);

            // The car faces +X, so its left is -Z.
            Keyboard.SetPressedKeys(Keys.Up, Keys.Left);
            race.Run(1, () => false);
            Assert.Equal(1f, race[0].Vehicle.Car.DestSteer);
            Assert.True(race[0].Orientation.Right.Z < -0.2f, "heading " + race[0].Orientation.Right);

            Keyboard.SetPressedKeys(Keys.Down);
            race.Step();
            Keyboard.SetPressedKeys();
            Assert.Equal(0f, race[0].Vehicle.Car.Throttle);
            Assert.Equal(1f, race[0].Vehicle.Car.Brake);
        }
    }
}
