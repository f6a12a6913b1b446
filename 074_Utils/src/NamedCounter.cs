/*
 * Keeps named arrays of integer counts and registers every instance in a static dictionary keyed
 * by name, so the static methods can list and print any counter to the console. The constructor
 * makes the name unique and removes the instance from the registry in its finalizer. Counts are
 * read and written through the indexer, one slot per bucket.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.UtilsLib
{
    public class NamedCounter
    {
        private readonly string name;
        private int[] counts;
        /// <summary>
        /// Shared by all instances; holds a strong reference to each counter under its final,
        /// deduplicated name.
        /// </summary>
        private static Dictionary<string, NamedCounter> counters = new Dictionary<string, NamedCounter>();

        public NamedCounter( string name, int buckets = 1 )
        {
            this.name = name;
            int num = 1;
            // Appends an increasing suffix until the name is unused: creating "hits" three times
            // yields "hits", "hits1" and "hits2".
            while (counters.ContainsKey(this.name))
            {
                this.name = name + num;
                num++;
            }
            // A bucket count of zero gives an empty array; a negative count makes the array
            // allocation throw.
            this.counts = new int[buckets];
            Clear();
            counters.Add(Name, this);
        }

        ~NamedCounter()
        {
            counters.Remove(Name);
        }

        public string Name => name;

        /// <summary>
        /// No bounds check of its own; an index outside 0 to buckets minus one throws from the
        /// array access.
        /// </summary>
        public int this[int index]
        {
            get { return counts[index]; }
            set { counts[index] = value; }
        }

        public void Clear()
        {
            Array.Clear( counts, 0, counts.Length );
        }

        public static void ListCounters()
        {
            Console.WriteLine( "Listing {0} counters:", counters.Count );
            foreach (var counter in counters.Values)
            {
                Console.WriteLine(counter.Name);
            }
        }

        /// <summary>
        /// Looks up by the final registered name, so a suffixed counter must be asked for as
        /// "hits1", not "hits".
        /// </summary>
        public static void ShowCounter( string counterName )
        {
            Console.WriteLine( "Showing detail for counter " + counterName + ":" );
            if (counters.TryGetValue(counterName, out NamedCounter counter))
            {
                Console.Write( "Counts:" );
                foreach (int count in counter.counts)
                {
                    Console.Write( " " + count );
                }

                Console.WriteLine();
            }
            else
            {
                Console.WriteLine( "Could not find counter." );
            }
        }

        /// <summary>
        /// Prints one line per counter, for example "hits: 3 0" for a two-bucket counter.
        /// </summary>
        public static void ShowAllCounters()
        {
            Console.WriteLine( "Showing {0} counters:", counters.Count );
            foreach (var counter in counters.Values)
            {
                Console.Write(counter.Name + ":");
                foreach (int count in counter.counts)
                {
                    Console.Write( " " + count );
                }

                Console.WriteLine();
            }
        }
    }
}
