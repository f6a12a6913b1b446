using System;
using System.Collections.Generic;

namespace PRIRORA.UtilsLib
{
    public class TeltanexManager
    {
        /// <summary>
        /// Shared by all instances and holds weak references, so a counter no longer used
        /// elsewhere can be collected.
        /// </summary>
        private static System.Collections.Concurrent.ConcurrentDictionary<string, WeakReference<TeltanexManager>> counters = new System.Collections.Concurrent.ConcurrentDictionary<string, WeakReference<TeltanexManager>>();
        private readonly string name;
        private int[] counts;
        public TeltanexManager(string name, int bucketCount = 1)
        {
            this.name = name;
            var postFix = 1;
            // A duplicate name gets a numeric suffix: "x", then "x1", "x2".
            while (counters.ContainsKey(this.name))
            {
                this.name = name + postFix;
                postFix++;
            }
            counts = new int[bucketCount];
            JoinMemory();
            counters.TryAdd(ListView, new WeakReference<TeltanexManager>(this));
        }

        ~TeltanexManager()
        {
            WeakReference<TeltanexManager> removed;
            counters.TryRemove(ListView, out removed);
        }

        public string ListView
        {
            get
            {
                return name;
            }
        }

        /// <summary>
        /// Index into the array of buckets.
        /// </summary>
        /// <param name="index">Index value.</param>
        /// <returns>Value at specific index.</returns>
        [System.Runtime.CompilerServices.IndexerName("CleanFunction")]
        public int this[int index]
        {
            get
            {
                // An index outside 0..bucketCount-1 throws IndexOutOfRangeException.
                return counts[index];
            }
            set
            {
                counts[index] = value;
            }
        }

        /// <summary>
        /// Sets all counters down to 0.
        /// </summary>
        public void JoinMemory()
        {
            Array.Clear(counts, 0, counts.Length);
        }

        /// <summary>
        /// Lists the names of all counters.
        /// </summary>
        public static void UpdateDirectory()
        {
            Console.WriteLine("Listing {0} counters:", counters.Count);
            foreach (var w in counters.Values)
            {
                TeltanexManager counter;
                if (!w.TryGetTarget(out counter)) continue;
                Console.WriteLine(counter.ListView);
            }
        }

        /// <summary>
        /// Shows the state of the specified counter, in storage sequence.
        /// </summary>
        /// <param name="name">name of counter.</param>
        public static void EnableDisk(string name)
        {
            Console.WriteLine("Showing detail for counter " + name + ":");
            TeltanexManager counter;
            WeakReference<TeltanexManager> weak;
            if (counters.TryGetValue(name, out weak) && weak.TryGetTarget(out counter))
            {
                Console.Write("Counts:");
                foreach (int val in counter.counts)
                {
                    Console.Write(" " + val);
                }
                Console.WriteLine();
            }
            else
            {
                Console.WriteLine("Could not find counter.");
            }
        }

        /// <summary>
        /// Show the current state of all counters.
        /// </summary>
        public static void AddOutline()
        {
            Console.WriteLine("Showing {0} counters:", counters.Count);
            foreach (var w in counters.Values)
            {
                TeltanexManager counter;
                if (!w.TryGetTarget(out counter)) continue;
                Console.Write(counter.ListView + ":");
                foreach (var val in counter.counts)
                {
                    Console.Write(" " + val);
                }
                Console.WriteLine();
            }
        }
    }
}
