using System;
using System.Collections.Generic;

namespace PRIRORA.UtilsLib
{
    public class TeltanexManager
    {
        /// <summary>
        /// Shared by all instances without locking, so creating counters from several threads at
        /// once is not supported.
        /// </summary>
        private static Dictionary<string, TeltanexManager> counters = new Dictionary<string, TeltanexManager>();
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
            // The static dictionary keeps the instance reachable, so this finalizer does not run
            // while the entry exists.
            counters.Add(ListView, this);
        }

        ~TeltanexManager()
        {
            counters.Remove(ListView);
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
            foreach (var counter in counters.Values)
            {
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
            if (counters.TryGetValue(name, out counter))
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
            foreach (var counter in counters.Values)
            {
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
