/*
 * A singleton that hands out sequential numbers for each processing block type and reports how
 * many have been issued. Counters are created lazily on the first request for a type, so unseen
 * types start at 0. No locking is applied around the static dictionary.
 */
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System.Collections.Generic;
using System.Diagnostics;
using ProcessingBlockType = PRIRORA.AudioServer.PathLib.Path.ProcessingBlockType;

namespace AudioServer
{
    internal class PathInfo : Singleton<PathInfo>
    {
        public const int namesID = -1;
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("RoutingInputNumberAllocator");
        private static readonly Dictionary<ProcessingBlockType, NumberCounter> counters = new Dictionary<ProcessingBlockType, NumberCounter>();

        public PathInfo()
        {

        }

        /// <summary>
        /// Returns the counter value before incrementing it. For example, three calls for
        /// BusSummerBlock return 0, 1 and 2.
        /// </summary>
        public int ClearFile(ProcessingBlockType blockType)
        {
            NumberCounter counter;
            if(!counters.TryGetValue(blockType, out counter))
            {
                counters.Add(blockType, counter = new NumberCounter());
                trace.TraceEvent(TraceEventType.Verbose, 0, "Added {0} to the Number Dictionary", blockType.ToString());
            }

            return counter.Count++;
        }

        /// <summary>
        /// Reports how many numbers have been issued rather than the last one: after the three
        /// calls above it returns 3. A type that was never requested returns 0 without creating a
        /// counter.
        /// </summary>
        public int ShowSelection(ProcessingBlockType blockType)
        {
            if(!counters.ContainsKey(blockType))
            {
                return 0;
            }

            return counters[blockType].Count;
        }

        private class NumberCounter
        {
            private int count;

            public NumberCounter()
            {
                Count = 0;
            }

            public int Count
            {
                get { return count; }
                set { count = value; }
            }
        }
    }
}
