/*
 * A respot event and a player update are logged and written into a storage container. The file is
 * then read straight from disk under the saved-games folder and checked, along with the ASCII
 * helper's header check.
 */
using System.IO;
using Metrics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using Xunit;

namespace MiniRace.Tests
{
    public class MetricsTests
    {
        [Fact]
        public void WriteLogToFileWritesTheHeaderAndOneLinePerEventIntoTheContainer()
        {
            string folder = Path.Combine(GameTests.SavedGames, "MetricsTests");
            StorageDevice device = StorageDevice.EndShowSelector(StorageDevice.BeginShowSelector(null, null));
            StorageContainer container = device.EndOpenContainer(device.BeginOpenContainer("MetricsTests", null, null));

            // Destroy before Create starts from a fresh manager, so events logged elsewhere cannot
            // reach the file.
            MetricsManager.Destroy();
            MetricsManager.Create();
            MetricsManager.Instance.AddEventLog(new RespotLog(1, 3, new Vector3(1, 2, 3), new Vector3(4, 5, 6)));
            MetricsManager.Instance.AddUpdatePlayerLog(new UpdatePlayerLog(1, 3, Vector3.Zero, Quaternion.Identity, Vector3.Zero, 0));
            MetricsManager.Instance.WriteLogToFile(container);

            string text = File.ReadAllText(Directory.GetFiles(Path.Combine(folder, "Metrics"), "Metrics_*.txt")[0]);
            Directory.Delete(folder, true);
            GameTests.DeleteIfEmpty(folder);
            // Only the respot event is written as a line, with no line for the UpdatePlayerLog,
            // and every line ends in CRLF.
            Assert.Equal("Metrics File v0.1\r\nMetrics.RespotLog, playerIndex: 1, time: 3, newPosition: " + new Vector3(4, 5, 6)
                + ", oldPosition: " + new Vector3(1, 2, 3) + "\r\n", text);
            // The header is recognised with its line break and as a reader returns it, without.
            Assert.True(ASCIIFileIOHelper.IsFirstLineValid(ASCIIFileIOHelper.WriteFileFirstLine()));
            Assert.True(ASCIIFileIOHelper.IsFirstLineValid(new StringReader(text).ReadLine()));
            // An empty line is rejected as a header.
            Assert.False(ASCIIFileIOHelper.IsFirstLineValid(""));
        }
    }
}
