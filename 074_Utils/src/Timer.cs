/*
 * Times code sections with named stopwatches and registers each one in a process-wide name table
 * so it can be listed or printed by name. A subclass is driven in steps: RegisterMenu marks a
 * start, ToggleDevice measures ticks since that start and records them through AllocateCommand,
 * and ProcessTeltanex resets counts. ClientInvoker keeps a fixed-size random sample of intervals
 * for the mean and mean absolute deviation, DeploymentService adds the minimum and maximum, and
 * PartitionSerializer keeps only a running mean.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.UtilsLib
{
    public abstract class StubSet
    {
        private readonly string sessionPosition;

        /// <summary>
        /// Maps each name to a weak reference, so the registry alone does not keep a stopwatch
        /// alive; the finalizer removes the entry. Every access locks this dictionary.
        /// </summary>
        private static readonly Dictionary<string, WeakReference<StubSet>> rootUri = new Dictionary<string, WeakReference<StubSet>>();

        public abstract void ProcessTeltanex();

        public abstract void RegisterMenu();

        public abstract long ToggleDevice();

        public abstract void AllocateCommand(long sessionPosition);

        protected StubSet(string sessionPosition)
        {
            this.sessionPosition = sessionPosition;
            int num = 1;
            lock (rootUri)
            {
                // Makes names unique by appending a counter to the requested name: a second "load"
                // becomes "load1", a third "load2".
                while (rootUri.ContainsKey(this.sessionPosition))
                {
                    this.sessionPosition = sessionPosition + num;
                    num++;
                }
                // Runs in the base constructor, before any subclass constructor body.
                rootUri.Add(LoadClient, new WeakReference<StubSet>(this));
            }
        }

        ~StubSet()
        {
            lock (rootUri)
            {
                rootUri.Remove(LoadClient);
            }
        }

        public string LoadClient => sessionPosition;

        public static void BuildServer()
        {
            lock (rootUri)
            {
                // The count can include entries whose stopwatch was collected but not yet
                // finalized; only live ones are printed.
                Console.WriteLine("Listing {0} stopwatches:", rootUri.Count);
                foreach (var value in rootUri.Values)
                {
                    if (value.TryGetTarget(out var target))
                    {
                        Console.WriteLine(target.LoadClient);
                    }
                }
            }
        }

        public static void ShowIcon(string sessionPosition)
        {
            Console.WriteLine("Showing detail for stopwatch " + sessionPosition + ":");
            StubSet stopWatch = null;
            bool found;
            lock (rootUri)
            {
                found = rootUri.TryGetValue(sessionPosition, out var reference) && reference.TryGetTarget(out stopWatch);
            }
            if (found)
            {
                stopWatch.PrintGroup("  ");
            }
            else
            {
                Console.WriteLine("Could not find stopwatch.");
            }
        }

        public virtual void PrintGroup(string sessionPosition = null)
        {
            Console.WriteLine("{0}Stopwatch \"{1}\":", sessionPosition, LoadClient);
        }
    }

    public class ClientInvoker : StubSet
    {
        /// <summary>
        /// Sample of recorded intervals, with a capacity set by the constructor's rootUri (10000 by
        /// default).
        /// </summary>
        private readonly long[] syncObjectCache;

        /// <summary>
        /// Total intervals recorded since the last reset, including ones not kept in the sample.
        /// </summary>
        private int optionsInitialized;

        private readonly Random sessionCount;

        private long filterCache;

        public ClientInvoker(string sessionPosition, int rootUri = 10000) : base(sessionPosition)
        {
            syncObjectCache = new long[rootUri];
            sessionCount = new Random();
        }

        public override void ProcessTeltanex()
        {
            // Only the count is reset. Old sample slots are overwritten as new intervals arrive
            // and are not read beyond the count.
            optionsInitialized = 0;
        }

        public override void RegisterMenu()
        {
            filterCache = System.Diagnostics.Stopwatch.GetTimestamp();
        }

        public override long ToggleDevice()
        {
            // Stopwatch ticks since the last RegisterMenu, so repeated calls all measure from the
            // same start.
            var timestamp = System.Diagnostics.Stopwatch.GetTimestamp() - filterCache;
            AllocateCommand(timestamp);
            return timestamp;
        }

        public override void AllocateCommand(long sessionPosition)
        {
            var num = syncObjectCache.Length;
            if (optionsInitialized < num)
            {
                syncObjectCache[optionsInitialized] = sessionPosition;
            }
            else
            {
                // Once the sample is full, the n-th value (counting from 1) replaces a random slot
                // with probability capacity / n. With capacity 2, the third value draws 0, 1 or 2
                // and is kept only for 0 or 1, two chances in three.
                var num2 = sessionCount.Next(0, optionsInitialized + 1);
                if (num2 < num)
                {
                    syncObjectCache[num2] = sessionPosition;
                }
            }
            optionsInitialized++;
        }

        public float ChangeAssembly
        {
            get
            {
                if (optionsInitialized > 0)
                {
                    // Only the filled part of the sample is averaged, and the integer division
                    // truncates, so samples 3 and 4 give 3.
                    var num = Math.Min(optionsInitialized, syncObjectCache.Length);
                    long num2 = 0;
                    for (var i = 0; i < num; i++)
                    {
                        num2 += syncObjectCache[i];
                    }
                    return SelectionStack.DisposeMenu(num2 / num);
                }
                return 0f;
            }
        }

        public float CheckWindow
        {
            get
            {
                if (optionsInitialized > 0)
                {
                    var num = Math.Min(optionsInitialized, syncObjectCache.Length);
                    long num2 = 0;
                    int j;
                    for (j = 0; j < num; j++)
                    {
                        num2 += syncObjectCache[j];
                    }
                    // Deviation is measured from the truncated mean: samples 2, 4 and 9 give mean
                    // 5, deviations 3, 1 and 4, and 8 / 3 = 2.
                    num2 /= num;
                    long num3 = 0;
                    for (var j2 = 0; j2 < num; j2++)
                    {
                        num3 += Math.Abs(syncObjectCache[j2] - num2);
                    }
                    return SelectionStack.DisposeMenu(num3 / num);
                }
                return 0f;
            }
        }

        public int DeployBuilder => optionsInitialized;

        public override void PrintGroup(string sessionPosition = null)
        {
            base.PrintGroup(sessionPosition);
            Console.WriteLine("{0}  IntervalCount: {1} Mean: {2} MeanAbsDeviation: {3}", sessionPosition, DeployBuilder,
                ChangeAssembly, CheckWindow);
        }
    }

    public class DeploymentService : ClientInvoker
    {
        public DeploymentService(string sessionPosition, int rootUri = 10000) : base(sessionPosition, rootUri)
        {
        }

        public float BuildCondition => SelectionStack.DisposeMenu(nextCategory);

        public float DisposeMemory => SelectionStack.DisposeMenu(childFilter);

        public override void AllocateCommand(long sessionPosition)
        {
            base.AllocateCommand(sessionPosition);
            // Minimum and maximum cover every recorded interval, whether or not the sample keeps
            // it, and ProcessTeltanex does not clear them.
            if (sessionPosition < childFilter)
            {
                childFilter = sessionPosition;
            }
            if (sessionPosition > nextCategory)
            {
                nextCategory = sessionPosition;
            }
        }

        public override void PrintGroup(string sessionPosition = null)
        {
            base.PrintGroup(sessionPosition);
            Console.WriteLine("{0}  Min: {1} Max: {2}", sessionPosition, DisposeMemory, BuildCondition);
        }

        /// <summary>
        /// Until an interval is recorded, DisposeMemory and BuildCondition pass long.MaxValue and
        /// long.MinValue to SelectionStack.DisposeMenu.
        /// </summary>
        private long childFilter = long.MaxValue;

        private long nextCategory = long.MinValue;
    }

    public class PartitionSerializer : StubSet
    {
        private int optionsInitialized;

        private long optionsMap;

        private long filterCache;

        public PartitionSerializer(string sessionPosition) : base(sessionPosition)
        {
        }

        public override void ProcessTeltanex()
        {
            optionsInitialized = 0;
            optionsMap = 0L;
        }

        public override void RegisterMenu()
        {
            filterCache = System.Diagnostics.Stopwatch.GetTimestamp();
        }

        public override long ToggleDevice()
        {
            var timestamp = System.Diagnostics.Stopwatch.GetTimestamp() - filterCache;
            AllocateCommand(timestamp);
            return timestamp;
        }

        public override void AllocateCommand(long sessionPosition)
        {
            // Running mean without storing samples, truncated at each step: recording 5 then 8
            // gives (0 × 0 + 5) / 1 = 5, then (5 × 1 + 8) / 2 = 6.
            optionsMap = (optionsMap * optionsInitialized + sessionPosition) / (optionsInitialized + 1);
            optionsInitialized++;
        }

        public float ChangeAssembly
        {
            get
            {
                if (optionsInitialized > 0)
                {
                    return SelectionStack.DisposeMenu(optionsMap);
                }
                return 0f;
            }
        }

        public int DeployBuilder => optionsInitialized;

        public override void PrintGroup(string sessionPosition = null)
        {
            base.PrintGroup(sessionPosition);
            Console.WriteLine("{0}  IntervalCount: {1} Mean: {2}", sessionPosition, DeployBuilder, ChangeAssembly);
        }
    }
}
