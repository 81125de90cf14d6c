using Microsoft.Xna.Framework;

namespace Shared.Utils
{
    /// <summary>
    /// One named section the Profiler times. Calls add to the current tick; TickFinished moves
    /// those totals into the LastTick values and starts the next tick from zero. Times are in
    /// milliseconds, memory in bytes.
    /// </summary>
    public class ProfilerItem
    {
        private double startTime;
        private long startMemory;
        private double tickTime;
        private int tickCalls;
        private long tickMemory;

        public string Name { get; private set; }
        public int DepthLevel { get; private set; }

        public double LastTickTime { get; private set; }
        public double LastTickTimeSingleCall { get; private set; }
        public int TimesCalledLastTick { get; private set; }
        public long LastMemoryAllocated { get; private set; }

        public ProfilerItem(string name, Color color)
        {
            this.Name = name;
        }

        public void Start(double time, long memory, int depthLevel)
        {
            this.startTime = time;
            this.startMemory = memory;
            this.DepthLevel = depthLevel;
        }

        public void End(double time, long memory)
        {
            this.tickTime += time - this.startTime;
            this.tickMemory += memory - this.startMemory;
            this.tickCalls++;
        }

        /// <summary>
        /// The time of a single call is the average over the tick's calls.
        /// </summary>
        public void TickFinished()
        {
            this.LastTickTime = this.tickTime;
            this.TimesCalledLastTick = this.tickCalls;
            this.LastTickTimeSingleCall = this.tickCalls > 0 ? this.tickTime / this.tickCalls : 0.0;
            this.LastMemoryAllocated = this.tickMemory;

            this.tickTime = 0.0;
            this.tickCalls = 0;
            this.tickMemory = 0;
        }
    }
}
