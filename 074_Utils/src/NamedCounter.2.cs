namespace PRIRORA.UtilsLib {

    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A fixed-size array of counts registered under a unique name in a process-wide table.
    /// </summary>
    public class NamedCounter {

        public string Name { get { return this.name; } }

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
        /// Not synchronized; constructing counters or listing them from several threads at once is
        /// unsupported.
        /// </summary>
        private static readonly Dictionary<string, NamedCounter> counters = new Dictionary<string, NamedCounter>();

        #endregion

        #region Fields

        private readonly string name;

        private int[] counts;

        #endregion

        #region Constructors

        public NamedCounter(string name, int size = 1) {
            this.name = name;
            var i = 1;
            // A taken name gets a number appended: a second "hits" becomes "hits1", a third
            // "hits2".
            while (counters.ContainsKey(this.name)) {
                this.name = name + i;
                i++;
            }
            // A size of zero gives an empty array; a negative size throws before the counter is
            // registered.
            this.counts = new int[size];
            this.Reset();
            counters.Add(this.Name, this);
        }

        #endregion

        /// <summary>
        /// The static table holds a strong reference, so the finalizer does not run while the
        /// counter stays registered.
        /// </summary>
        ~NamedCounter() {
            counters.Remove(this.Name);
        }

        #region Methods

        public void Reset() {
            Array.Clear(this.counts, 0, this.counts.Length);
        }

        public static void ListCounters() {
            Console.WriteLine("Listing {0} counters:", counters.Count);
            foreach (var counter in counters.Values)
                Console.WriteLine(counter.Name);
        }

        public static void ShowCounter(string name) {
            Console.WriteLine("Showing detail for counter " + name + ":");
            NamedCounter counter;
            if (counters.TryGetValue(name, out counter)) {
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
            foreach (var counter in counters.Values) {
                Console.Write(counter.Name + ":");
                foreach (var cnt in counter.counts) Console.Write(" " + cnt);
                Console.WriteLine();
            }
        }

        #endregion
    }
}
