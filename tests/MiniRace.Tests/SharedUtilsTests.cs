/*
 * Tests of the shared utilities cover XML save and load of a linear curve and evaluation of a
 * curve read as car description XML holds it. They also check cones fitted around a box, profiler
 * call counts per tick, and the log's file switch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Shared.Utils;
using Xunit;

namespace MiniRace.Tests
{
    public class SharedUtilsTests
    {
        /// <summary>
        /// Wrapper so XmlSerializer can read a curve nested as the car description XML nests it.
        /// </summary>
        public class CurveHolder
        {
            public LinearCurve SteeringVsSpeed { get; set; }
        }

        [Fact]
        public void GenericIOSavesAndLoadsAnObject()
        {
            string file = Path.Combine(Path.GetTempPath(), "SharedUtilsTests_" + Guid.NewGuid() + ".xml");
            // The four arguments set the curve's ranges; MaxX 250 is checked after loading.
            var curve = new LinearCurve(0, 250, 0, 2);
            curve.AddPoint(new Vector2(100, 1));

            Assert.True(GenericIO<LinearCurve>.Save(curve, file));
            LinearCurve loaded = GenericIO<LinearCurve>.Load(file);
            File.Delete(file);

            Assert.Equal(250, loaded.MaxX);
            Assert.Equal(new[] { new Vector2(100, 1) }, loaded.Points);
            // Loading a file that no longer exists returns null rather than throwing.
            Assert.Null(GenericIO<LinearCurve>.Load(file));
        }

        [Fact]
        public void LinearCurveFromCarDescXmlInterpolatesBetweenPointsAndClampsBeyondThem()
        {
            const string xml = "<CurveHolder><SteeringVsSpeed><MinX>0</MinX><MaxX>100</MaxX><MinY>0</MinY><MaxY>1</MaxY><Points>" +
                "<Vector2><X>30</X><Y>0.5</Y></Vector2><Vector2><X>100</X><Y>0.2</Y></Vector2></Points></SteeringVsSpeed></CurveHolder>";
            var holder = (CurveHolder)new XmlSerializer(typeof(CurveHolder)).Deserialize(new StringReader(xml));
            LinearCurve curve = holder.SteeringVsSpeed;

            // 65 lies halfway from 30 to 100, so the value lies halfway from 0.5 to 0.2, which is
            // 0.35.
            Assert.Equal(0.35f, curve.GetValue(65), 5);
            Assert.Equal(0.5f, curve.GetValue(30));
            // Below the first point, its Y of 0.5 is held; above the last point, its Y of 0.2 is
            // held.
            Assert.Equal(0.5f, curve.GetValue(0));
            Assert.Equal(0.2f, curve.GetValue(150));

            curve.AddPoint(new Vector2(60, 0.8f));
            // AddPoint keeps points ordered by X, so 60 goes between 30 and 100.
            Assert.Equal(new[] { 30f, 60f, 100f }, curve.Points.Select(p => p.X));
            // A curve with no points gives 0.
            Assert.Equal(0, new LinearCurve(0, 250, 0, 2).GetValue(10));
        }

        [Fact]
        public void BoundingConesAroundABoxAheadOfTheApexTakeItsDepthsAndHalfAngles()
        {
            // The box lies 10 to 20 in front of the apex along -Z, giving near 10 and far 20. Its
            // half-width of 1 at depth 10 sets the widest half angle, atan(1/10).
            var box = new BoundingBox(new Vector3(-1, -1, -20), new Vector3(1, 1, -10));
            var boxes = new List<BoundingBox> { box };
            // Built from boxes, from boxes with direction -Z, and from the box's eight corners,
            // the cones must all agree.
            var cones = new[]
            {
                new BoundingCone(boxes, Matrix.Identity, Vector3.Zero),
                new BoundingCone(boxes, Matrix.Identity, Vector3.Zero, new Vector3(0, 0, -1)),
                new BoundingCone(box.GetCorners().ToList(), Matrix.Identity, Vector3.Zero),
            };

            Assert.All(cones, cone =>
            {
                Assert.Equal(10, cone.near, 3);
                Assert.Equal(20, cone.far, 3);
                Assert.Equal(Math.Atan(0.1), cone.fovX, 5);
                Assert.Equal(Math.Atan(0.1), cone.fovY, 5);
            });
        }

        [Fact]
        public void ProfilerItemsHoldTheFinishedTick()
        {
            Profiler profiler = Profiler.Instance;
            profiler.StartProfiling("Test Update", Color.White);
            for (int i = 0; i < 2; i++)
            {
                profiler.StartProfiling("Test Physics");
                profiler.EndProfiling("Test Physics");
            }
            profiler.EndProfiling("Test Update");
            profiler.TickFinished();

            ProfilerItem outer = profiler.Items.First(item => item.Name == "Test Update");
            ProfilerItem inner = profiler.Items.First(item => item.Name == "Test Physics");
            // Physics ran inside Update, so it sits one level deeper.
            Assert.Equal(inner.DepthLevel, outer.DepthLevel + 1);
            // Two start and end pairs within the tick count as two calls.
            Assert.Equal(2, inner.TimesCalledLastTick);
            Assert.True(outer.LastTickTime >= inner.LastTickTime);

            profiler.TickFinished();
            // A tick with no calls resets the count to 0.
            Assert.Equal(0, inner.TimesCalledLastTick);
        }

        [Fact]
        public void LogWritesToItsFileOnlyWhileLogToFileIsSet()
        {
            // The GUID folder does not exist yet and the test creates none, so opening the log
            // must create it.
            string file = Path.Combine(Path.GetTempPath(), "SharedUtilsTests_" + Guid.NewGuid(), "Log.txt");
            // With no file open, WriteLine is called once; the test only needs it not to throw.
            Log.CloseLogFile();
            Log.WriteLine("no file open");

            // LogToFile is set before the file opens. Only the line written while it is true
            // reaches the file.
            Log.LogToFile = true;
            Log.OpenLogFile(file);
            Log.WriteLine("kept");
            Log.LogToFile = false;
            Log.WriteLine("dropped");
            Log.CloseLogFile();

            string text = File.ReadAllText(file);
            Directory.Delete(Path.GetDirectoryName(file), true);
            Assert.Contains("kept", text);
            Assert.DoesNotContain("dropped", text);
        }
    }
}
