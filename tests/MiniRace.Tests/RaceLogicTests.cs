/*
 * Race tests run the whole game through GameTests.Run and start a single race by feeding menu key
 * presses. They then advance frames until a condition holds and check leaderboard order,
 * respotting, the shadow-mapped lighting pass and the human car's response to keys. One test
 * builds a player camera on its own, without a game.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using PlayerLogic;
using TrackLogic;
using Xunit;

namespace MiniRace.Tests
{
    // Single races on the first track, run through the game as GameTests runs it.
    public class RaceLogicTests
    {
        [Fact]
        public void LeaderboardOrdersTheCarsStillRacingByTheirProgress()
        {
            GameTests.Run(false, game =>
            {
                // Player 0 is the human, who presses nothing; the other seven are AI.
                game.StartSingleRace(Keys.Down, Keys.Down);
                List<Player> players = Enumerable.Range(0, game.Race.RaceSetupInfo.NumberOfPlayers).Select(game.Player).ToList();
                // Waits until every AI car has more progress than the idle human, who must then be
                // last.
                game.Until(() => players.Skip(1).All(p => p.ProgressInRace > players[0].ProgressInRace));

                // Positions count from 0, so last of eight is 7.
                Assert.Equal(7, players[0].LeaderboardPosition);
                // Ordering players by progress, highest first, must give positions 0 to 7 in turn.
                Assert.Equal(Enumerable.Range(0, 8), players.OrderByDescending(p => p.ProgressInRace).Select(p => p.LeaderboardPosition));
            });
        }

        [Fact]
        public void CarLeftOffTheTrackIsRespottedOntoIt()
        {
            GameTests.Run(false, game =>
            {
                game.StartSingleRace(Keys.Down, Keys.Down);
                Player human = game.Player(0);
                // 40 m to the left of the start line, off the road; the car drives along its Right vector.
                human.SetPosition(human.Position + 40 * Vector3.Cross(Vector3.Up, human.Orientation.Right));
                // A U outside 0 to 1 marks a point off the road, and the small margins keep a car
                // resting on the edge from passing.
                Assert.True(human.TrackPoint.U > 1.01f || human.TrackPoint.U < -0.01f);

                // Waits at most 7 seconds of frames at 60 per second for the respot manager to
                // flag player 0. It then steps one more frame before reading the car's track
                // point.
                game.Until(() => game.Race.MiniRace.RespotManager.Output.playerOutput[0].mustRespot, 7 * 60);
                game.Frames(1);

                TrackPoint pt = human.TrackPoint;
                Assert.NotNull(pt.Link);
                Assert.InRange(pt.U, 0f, 1f);
                Assert.InRange(pt.V, 0f, 1f);
            });
        }

        [Fact]
        public void LightingPassGetsTheShadowMapAndTheLightCameraFollowsAChangedLightDirection()
        {
            GameTests.Run(false, game =>
            {
                game.StartSingleRace(Keys.Down, Keys.Right, Keys.Right, Keys.Right, Keys.Down);  // No AI
                Graphics.DirectionalLight light = game.Race.MiniRace.Light;
                Vector3 direction = Vector3.Normalize(new Vector3(1, -2, 1));
                light.Direction = direction;
                game.Frames(1);

                Assert.NotNull(light.ShadowMapBlurredTexture);
                // The blurred shadow map must be the very texture bound to the lighting effect's
                // ShadowMapTexture parameter.
                Assert.Same(light.ShadowMapBlurredTexture, light.LightEffect.Parameters["ShadowMapTexture"].GetValueTexture2D());
                // The inverted view matrix is the light camera's world matrix. One frame after the
                // change, its Forward must lie along the new direction within a cosine of 0.999.
                Assert.True(Vector3.Dot(Matrix.Invert(light.LightCamera.ViewMatrix).Forward, direction) > 0.999f);
            });
        }

        [Fact]
        public void PlayerCameraWithNoPlayerLooksDownOnTheOriginFromItsHeight()
        {
            var camera = new PlayerCamera(null, new PlayerCameraConfig(), 16 / 9f);
            camera.HeightAt0 = 120;
            camera.Update(1 / 60f);

            // With no player to follow, the camera sits at HeightAt0 above the origin; the
            // inverted view's translation is the camera position.
            Assert.Equal(new Vector3(0, 120, 0), Matrix.Invert(camera.ViewMatrix).Translation);
        }

        [Fact]
        public void HumanCarFollowsTheArrowKeys()
        {
            GameTests.Run(false, game =>
            {
                // No AI, so the human drives alone.
                game.StartSingleRace(Keys.Down, Keys.Right, Keys.Right, Keys.Right, Keys.Down);
                Player human = game.Player(0);
                Assert.Equal(1, game.Race.RaceSetupInfo.NumberOfPlayers);
                Vector3 start = human.Position;
                Vector3 forward = human.Orientation.Right;
                // Up crossed with forward gives the car's left: for forward (1,0,0) it is
                // (0,0,-1).
                Vector3 left = Vector3.Cross(Vector3.Up, forward);

                Keyboard.SetPressedKeys(Keys.Up);
                game.Frames(2 * 60);
                Assert.Equal(1f, human.Vehicle.Car.Throttle);
                Assert.Equal(0f, human.Vehicle.Car.DestSteer);
                // Two seconds at full throttle must carry the car more than 5 m along its starting
                // heading.
                Assert.True(Vector3.Dot(human.Position - start, forward) > 5f);

                Keyboard.SetPressedKeys(Keys.Up, Keys.Left);
                game.Frames(60);
                Assert.Equal(1f, human.Vehicle.Car.DestSteer);
                // A second of full left steer must turn the heading toward the starting left
                // vector; the message shows the heading on failure.
                Assert.True(Vector3.Dot(human.Orientation.Right, left) > 0.2f, "heading " + human.Orientation.Right);

                Keyboard.SetPressedKeys(Keys.Down);
                game.Frames(1);
                Assert.Equal(0f, human.Vehicle.Car.Throttle);
                // On the very next frame, Down alone gives zero throttle and full brake.
                Assert.Equal(1f, human.Vehicle.Car.Brake);
            });
        }
    }
}
