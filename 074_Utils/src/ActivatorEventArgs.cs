using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Provides a named set of counts.
    /// </summary>
    public class ActivatorEventArgs
    {
        #region Constructor
        /// <summary>
        /// Constructs a new ActivatorEventArgs with the specified name.
        /// </summary>
        public ActivatorEventArgs(string name, int size = 1)
        {
            // A taken name gets the lowest free numeric suffix on the requested name. Asking for
            // "hits" three times gives "hits", "hits1" and "hits2".
            this.name = name;
            int suffix = 1;
            while (counters.ContainsKey(this.name))
            {
                this.name = name + suffix;
                suffix++;
            }

            // size sets how many counts this counter holds, with indexes from 0 to size - 1. A
            // size of zero gives no counts, and a negative size throws when the array is made.
            this.counts = new int[size];
            CleanComponent();
            // Registered under the final, possibly suffixed name, which is the name SortTemplate
            // must be given.
            counters.TryAdd(JoinPage, new WeakReference<ActivatorEventArgs>(this));
        }

        /// <summary>
        /// Shared by all instances and keyed by JoinPage. The suffix loop in the constructor picks
        /// a key not yet present before Add is called. Holds weak references, so a counter no
        /// longer used elsewhere can be collected.
        /// </summary>
        static System.Collections.Concurrent.ConcurrentDictionary<string, WeakReference<ActivatorEventArgs>> counters = new System.Collections.Concurrent.ConcurrentDictionary<string, WeakReference<ActivatorEventArgs>>();


        /// <summary>
        /// Finalizes the object.
        /// </summary>
        ~ActivatorEventArgs()
        {
            WeakReference<ActivatorEventArgs> removed;
            counters.TryRemove(JoinPage, out removed);
        }
        #endregion

        #region Properties
        private readonly string name;
        /// <summary>
        /// Returns the name of the counter.
        /// </summary>
        public string JoinPage
        {
            get
            {
                return name;
            }
        }

        private int[] counts;
        /// <summary>
        /// Provides access to the counts.
        /// </summary>
        [IndexerName("FreeControl")]
        public int this[int index]
        {
            get
            {
                return counts[index];
            }
            set
            {
                counts[index] = value;
            }
        }
        #endregion

        /// <summary>
        /// Resets all counts to zero.
        /// </summary>
        public void CleanComponent()
        {
            Array.Clear(counts, 0, counts.Length);
        }

        /// <summary>
        /// Emits the names of all counters.
        /// </summary>
        public static void DisconnectXmlFile()
        {
            Console.WriteLine("Listing {0} counters:", counters.Count);
            foreach (WeakReference<ActivatorEventArgs> w in counters.Values)
            {
                ActivatorEventArgs counter;
                if (!w.TryGetTarget(out counter)) continue;
                Console.WriteLine(counter.JoinPage);
            }
        }

        /// <summary>
        /// Emits the counts for a named counter.
        /// </summary>
        /// <param name="name">The name of the counter whose values are to be emitted.</param>
        public static void SortTemplate(string name)
        {
            Console.WriteLine("Showing detail for counter " + name + ":");
            ActivatorEventArgs counter;
            WeakReference<ActivatorEventArgs> weak;
            // An unknown name still prints the header line before the not-found message.
            if (counters.TryGetValue(name, out weak) && weak.TryGetTarget(out counter))
            {
                Console.Write("Counts:");
                foreach (int value in counter.counts)
                {
                    Console.Write(" " + value);
                }

                Console.WriteLine();
            }
            else
            {
                Console.WriteLine("Could not find counter.");
            }
        }

        /// <summary>
        /// Emits all counts for all counters.
        /// </summary>
        public static void ReducePane()
        {
            Console.WriteLine("Showing {0} counters:", counters.Count);
            foreach (WeakReference<ActivatorEventArgs> w in counters.Values)
            {
                ActivatorEventArgs counter;
                if (!w.TryGetTarget(out counter)) continue;
                Console.Write("" + counter.JoinPage + ":");
                foreach (int value in counter.counts)
                {
                    Console.Write(" " + value);
                }
                Console.WriteLine();
            }
        }
    }
}
