/*
 * Tests load each menu track and check its logic graph. The nodes must form a closed loop whose
 * link distances add up to the reported total length, and node zero alone must mark the start line
 * and sit at the finish line. A track point moved along every link must report that link and a
 * growing lap distance. The start grid must put eight separate cars on the last link, short of its
 * end node, with their Right vectors along it. The first two tests share LoadTrack, while the grid
 * test reads the logic file directly.
 */
using System.Linq;
using JigLibX.Collision;
using JigLibX.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using MiniRaceSetupInfo;
using TrackLogic;
using Xunit;

namespace MiniRace.Tests
{
    public class TrackTests
    {
        static Track LoadTrack(string filename)
        {
            // A physics system with a sweep-and-prune collision system is set up before the track
            // loads, and the test keeps no reference to it.
            new PhysicsSystem().CollisionSystem = new CollisionSystemSAP();
            var track = new Track(new RaceSetupInfo { TrackFilename = filename });
            // LoadContent reports success as a bool, and the filename becomes the failure message.
            Assert.True(track.LoadContent(new ContentManager(new GameServiceContainer(), "Content")), filename);
            return track;
        }

        [Fact]
        public void EveryTrackOfTheMenuLoadsAsAClosedLoopWithItsStartLineAtNodeZero()
        {
            foreach (var desc in AvailableTracks.Tracks)
            {
                Track track = LoadTrack(desc.TrackFilename);
                var logic = track.TrackLogic;
                var nodes = logic.Nodes;
                Assert.True(nodes.Count >= 16, desc.Name);
                float length = 0;
                for (int i = 0; i < nodes.Count; ++i)
                {
                    // Link i must end at node i+1, and the modulo makes the last link close the
                    // loop. With 16 nodes, link 15 ends at node 0.
                    Assert.Same(nodes[(i + 1) % nodes.Count], logic.Links[i].Node2);
                    length += Vector3.Distance(nodes[i].Position, nodes[(i + 1) % nodes.Count].Position);
                }
                // The comparison uses one decimal place, which absorbs float rounding in the
                // summed distances.
                Assert.Equal(length, logic.TotalLength, 1);
                // There must be exactly one start-line node, and it must be node 0.
                Assert.Equal(new[] { nodes[0] }, nodes.Where(n => n.IsStartLineNode));
                Assert.Equal(nodes[0].Position, track.FinishLine.Transform.Translation);
            }
        }

        [Fact]
        public void TrackPointFollowingACarReportsItsLinkAndLapDistance()
        {
            var logic = LoadTrack("Content\\Tracks\\TeenBedroom\\TeenBedroom.xml").TrackLogic;
            // The first grid slot lies before the start line, so its point falls on the last link
            // with a lap distance no more than 10 units below the full length.
            var point = new TrackPoint(logic, logic.StartGrid.GetInitialPosition(0).Translation);
            Assert.Same(logic.Links.Last(), point.Link);
            Assert.InRange(point.GetLapDistance(), logic.TotalLength - 10, logic.TotalLength);

            float distance = 0;
            foreach (TrackLink link in logic.Links)
            {
                // Sampling at v = 0.25, 0.5 and 0.75 avoids the link ends, which are shared with
                // the neighbouring links.
                for (float v = 0.25f; v < 1; v += 0.25f)
                {
                    point.UpdatePoint(Vector3.Lerp(link.Node1Pos, link.Node2Pos, v));
                    Assert.Same(link, point.Link);
                    // The expected lap distance is the length of all earlier links plus the
                    // fraction of this one. With 30 units before and a link of length 8, v = 0.5
                    // expects 34.
                    Assert.Equal(distance + v * link.Length, point.GetLapDistance(), 1);
                }
                distance += link.Length;
            }
        }

        [Fact]
        public void StartGridPlacesEightCarsOnTheLastLinkBehindTheLineFacingIt()
        {
            foreach (var desc in AvailableTracks.Tracks)
            {
                // Only the logic file named by the track description is read, with no content
                // manager or physics.
                var logic = TrackLogic.TrackLogic.Load(Track.Load(desc.TrackFilename).LogicTrackFilename);
                TrackLink last = logic.Links.Last();
                Vector3 dir = Vector3.Normalize(last.Node2Pos - last.Node1Pos);
                var slots = Enumerable.Range(0, 8).Select(i => logic.StartGrid.GetInitialPosition(i)).ToList();
                foreach (Matrix slot in slots)
                {
                    var point = new TrackPoint(logic, slot.Translation);
                    Assert.Same(last, point.Link);
                    // U must lie within 0.1 to 0.9, which keeps every slot clear of both ends of
                    // the link.
                    Assert.InRange(point.U, 0.1f, 0.9f);
                    Assert.True(Vector3.Dot(last.Node2Pos - slot.Translation, dir) > 2, desc.Name);
                    Assert.True(Vector3.Dot(slot.Right, dir) > 0.99f, desc.Name);
                    // The count includes the slot itself, so 1 means no other car is within 4
                    // units.
                    Assert.Equal(1, slots.Count(s => Vector3.Distance(s.Translation, slot.Translation) < 4));
                }
            }

            // A grid turned by a quarter of a right angle still holds every car.
            var turned = new StartGrid { GridOrientation = 45 };
            // IsPointInGrid must accept each of the grid's own slot positions.
            Assert.All(Enumerable.Range(0, 8), i => Assert.True(turned.IsPointInGrid(turned.GetInitialPosition(i).Translation), "car " + i));
        }
    }
}
