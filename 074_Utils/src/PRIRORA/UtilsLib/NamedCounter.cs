/*
 * Keeps a fixed-size array of integer counts under a name made unique in a static registry. Each
 * new counter adds a weak reference to itself under its final name, and its finalizer removes that
 * entry. The static listing methods print only counters whose weak reference still resolves, so
 * collected counters are skipped.
 */
namespace PRIRORA.UtilsLib {

    using System;
    using System.Collections.Generic;

    public class NamedCounter {

        public string Name { get { return this.name; } }

        /// <summary>
        /// The index must lie between 0 and size minus one; any other index throws
        /// IndexOutOfRangeException from the array.
        /// </summary>
        public int this[int index] {
            get {
                return this.counts[index];
            }
            set {
                this.counts[index] = value;
            }
        }

        #region Static Fields

        /// <summary>
        /// Holds weak references, so a counter no longer used elsewhere can be collected.
        /// </summary>
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, WeakReference<NamedCounter>> counters = new System.Collections.Concurrent.ConcurrentDictionary<string, WeakReference<NamedCounter>>();

        #endregion

        #region Fields

        private readonly string name;

        private int[] counts;

        #endregion

        #region Constructors

        public NamedCounter(string name, int size = 1) {
            this.name = name;
            var i = 1;
            // A taken name gets a numeric suffix on the original name: if "hits" and "hits1"
            // exist, a new counter named "hits" becomes "hits2".
            while (counters.ContainsKey(this.name)) {
                this.name = name + i;
                i++;
            }
            // A negative size throws OverflowException from the array allocation, before the
            // counter is registered.
            this.counts = new int[size];
            this.Reset();
            counters.TryAdd(this.Name, new WeakReference<NamedCounter>(this));
        }

        #endregion

        ~NamedCounter() {
            WeakReference<NamedCounter> removed;
            // The entry is removed by Name, which must therefore stay the name used at
            // registration.
            counters.TryRemove(this.Name, out removed);
        }

        #region Methods

        public void Reset() {
            Array.Clear(this.counts, 0, this.counts.Length);
        }

        public static void ListCounters() {
            // Count includes entries whose counter has been collected but not yet finalized, so
            // the header can show more counters than the names printed below it.
            Console.WriteLine("Listing {0} counters:", counters.Count);
            foreach (var w in counters.Values) {
                NamedCounter counter;
                if (w.TryGetTarget(out counter)) Console.WriteLine(counter.Name);
            }
        }

        public static void ShowCounter(string name) {
            Console.WriteLine("Showing detail for counter " + name + ":");
            NamedCounter counter;
            WeakReference<NamedCounter> weak;
            // Both the name lookup and the weak target must succeed; an unknown name and a
            // collected counter print the same message.
            if (counters.TryGetValue(name, out weak) && weak.TryGetTarget(out counter)) {
                Console.Write("Counts:");
                foreach (var cnt in counter.counts) Console.Write(" " + cnt);
                Console.WriteLine();
            }
            else {
                Console.WriteLine("Could not find counter.");
            }
        }

        public static void ShowAllCounters() {
            Console.WriteLine("Showing {0} counters:", counters.Count);
            foreach (var w in counters.Values) {
                NamedCounter counter;
                if (!w.TryGetTarget(out counter)) continue;
                Console.Write(counter.Name + ":");
                foreach (var cnt in counter.counts) Console.Write(" " + cnt);
                Console.WriteLine();
            }
        }

        #endregion
    }
}
