/*
 * Times named sections of each game tick and tracks managed-memory growth through one shared
 * instance. StartProfiling finds or creates an item by name and starts it with the current
 * stopwatch time, GC total memory and nesting depth; EndProfiling stops the matching item and
 * lowers the depth, so starts and ends must pair up. TickFinished closes the tick on every item,
 * then records the tick's duration and memory change into a 120-slot ring. Sorting and logging
 * then read each item's last-tick values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using Microsoft.Xna.Framework;

namespace Shared.Utils
{
    /// <summary>
    /// The profiler is used to track time spent in different parts of the game each tick.
    /// </summary>
    public class Profiler
    {
        private Stopwatch timer = new Stopwatch();
        private List<ProfilerItem> items = new List<ProfilerItem>();
        private string lastItemStarted;
        /// <summary>
        /// depthLevel goes up on every start and down on every end, so unbalanced calls leave later
        /// sections at the wrong depth.
        /// </summary>
        private int depthLevel;


        // keep track of memory allocation between ticks.
        private long totalMemoryAllocatedAtLastTick;
        /// <summary>
        /// Ring buffer of per-tick allocation deltas; nextTickListPos is the slot that TickFinished
        /// writes next, wrapping after 120 entries.
        /// </summary>
        private long[] listMemoryAllocatedInTicks = new long[MEMORY_ALLOCATED_TICKS_LIST_SIZE];
        private int nextTickListPos = 0;
        private const int MEMORY_ALLOCATED_TICKS_LIST_SIZE = 120;
        private double lastTickEnd;

        // Should long ticks by reported to the log so I can view them later.
        public bool ReportLongTicks { get; set; }

        public ReadOnlyCollection<ProfilerItem> Items {
            get { return new ReadOnlyCollection<ProfilerItem>(this.items); }
        }

        public double LastTickTime { get; private set; }
        public long LastMemoryAllocation { get; private set; }

        /// <summary>
        /// All 120 slots are averaged, including slots not yet written and still zero, so the
        /// average is pulled toward zero during the first 120 ticks; integer division truncates, so
        /// a sum of 1000 gives 8.
        /// </summary>
        public long AvgMemoryAllocationInTicks
        {
            get
            { 
                long allSum = 0;
                for (int i = 0; i < MEMORY_ALLOCATED_TICKS_LIST_SIZE; i++)
                    allSum += this.listMemoryAllocatedInTicks[i];
                allSum /= MEMORY_ALLOCATED_TICKS_LIST_SIZE;
                return allSum;
            }
        }

        /// <summary>
        /// A delta is negative when a garbage collection shrinks the heap between ticks, so the
        /// minimum and maximum can fall below zero.
        /// </summary>
        public long MinMemoryAllocationInTicks
        {
            get
            {
                long min = Int64.MaxValue;
                for (int i = 0; i < MEMORY_ALLOCATED_TICKS_LIST_SIZE; i++)
                    if (this.listMemoryAllocatedInTicks[i] < min)
                        min = this.listMemoryAllocatedInTicks[i];
                return min;
            }
        }

        public long MaxMemoryAllocationInTicks
        {
            get
            {
                long max = Int64.MinValue;
                for (int i = 0; i < MEMORY_ALLOCATED_TICKS_LIST_SIZE; i++)
                    if (this.listMemoryAllocatedInTicks[i] > max)
                        max = this.listMemoryAllocatedInTicks[i];
                return max;
            }
        }

        // Singleton
        private static Profiler instance = new Profiler();
        /// <summary>
        /// The single instance is built during the class's static initialization, which starts the
        /// stopwatch; all times are milliseconds since then.
        /// </summary>
        public static Profiler Instance { get { return instance; } }
        private Profiler()
        {
            this.timer.Start();
            this.ReportLongTicks = true;
        }

        /// <summary>
        /// After Release the instance cannot profile again: items and timer are null, and any later
        /// call that uses them throws.
        /// </summary>
        public void Release()
        {
            this.items.Clear();
            this.items = null;
            this.timer = null;
        }

        public void StartProfiling(string name)
        {
            StartProfiling(name, Color.White);
        }

        /// <summary>
        /// Sections opened inside an open one are one depth level deeper. The color is not kept:
        /// ProfilerItem takes it and drops it.
        /// </summary>
        public void StartProfiling(string name, Color color)
        {
            ProfilerItem item = FindItem(name);
            if (item == null)
            {
                item = new ProfilerItem(name, color);
                this.items.Add(item);
            }

            // GC.GetTotalMemory(false) reads the heap size without forcing a collection, so the
            // item sees the memory as it stands at that moment.
            item.Start(this.timer.Elapsed.TotalMilliseconds, GC.GetTotalMemory(false), this.depthLevel);
            this.depthLevel++;
            // Only the latest name is kept and ending does not restore the previous one, so after
            // nested starts A then B, two parameterless ends both target B.
            this.lastItemStarted = name;
        }

        public void EndProfiling(string name)
        {
            ProfilerItem item = FindItem(name);
            // The name must already have been started, because the found item is used without a
            // null check.
            item.End(this.timer.Elapsed.TotalMilliseconds, GC.GetTotalMemory(false));
            this.depthLevel--;
        }

        /// <summary>
        /// Ends the section started last.
        /// </summary>
        public void EndProfiling()
        {
            EndProfiling(this.lastItemStarted);
        }

        /// <summary>
        /// Closes the tick: each item's totals become its LastTick values, and the tick's time and
        /// the memory allocated since the last tick are stored.
        /// </summary>
        public void TickFinished()
        {
            foreach (ProfilerItem item in this.items)
            {
                item.TickFinished();
            }

            double now = this.timer.Elapsed.TotalMilliseconds;
            // Tick time is the stopwatch span between consecutive TickFinished calls; the first
            // tick measures from stopwatch start, since lastTickEnd begins at 0.
            this.LastTickTime = now - this.lastTickEnd;
            this.lastTickEnd = now;

            long totalMemory = GC.GetTotalMemory(false);
            // The delta is taken against the total at the previous tick; on the first call that
            // total is 0, so the whole heap counts as allocated.
            this.LastMemoryAllocation = totalMemory - this.totalMemoryAllocatedAtLastTick;
            this.totalMemoryAllocatedAtLastTick = totalMemory;
            this.listMemoryAllocatedInTicks[this.nextTickListPos] = this.LastMemoryAllocation;
            // After slot 119 is written the position wraps to 0, so the oldest value is
            // overwritten next.
            this.nextTickListPos = (this.nextTickListPos + 1) % MEMORY_ALLOCATED_TICKS_LIST_SIZE;
        }

        private ProfilerItem FindItem(string name)
        {
            for (int i = 0; i < this.items.Count; ++i)
            {
                if (this.items[i].Name == name)
                    return this.items[i];
            }
            return null;
        }

        /// <summary>
        /// This exchange sort swaps items in place and may change the relative order of items at
        /// the same depth.
        /// </summary>
        public void SortItemsByDepth()
        {
            // sorts from lowest DepthLevel at the top to highest
            for (int i = 0; i < this.items.Count; ++i) {
                ProfilerItem p1 = this.items[i];
                for (int j = i + 1; j < this.items.Count; ++j) {
                    ProfilerItem p2 = this.items[j];
                    if (p2.DepthLevel < p1.DepthLevel) {
                        this.items[i] = p2;
                        this.items[j] = p1;
                        p1 = p2;
                    }
                }
            }
        }

        public void LogProfilerToTTY()
        {
            foreach (ProfilerItem item in this.items) {

                string padding = "";
                // Each depth level adds two spaces of indent; every line shows last-tick total
                // time, call count, time per call, name and memory allocated.
                for (int i = 0; i < item.DepthLevel; ++i) {
                    padding += "  ";
                }

                Log.Write(string.Format("{0}{1:0.000} ({2}:{3:0.000}) {4} ({5})\n",
                    padding,
                    item.LastTickTime,
                    item.TimesCalledLastTick,
                    item.LastTickTimeSingleCall,
                    item.Name,
                    item.LastMemoryAllocated ));
            }
        }
    }
}
