using System.Diagnostics;

namespace Shared.Utils
{
    /// <summary>
    /// Reads the system's high-resolution tick counter: the ticks between two reads of Now, divided
    /// by Frequency, are seconds.
    /// </summary>
    public class HighPerformanceTimer
    {
        public long Now
        {
            get { return Stopwatch.GetTimestamp(); }
        }

        public long Frequency
        {
            get { return Stopwatch.Frequency; }
        }
    }
}
