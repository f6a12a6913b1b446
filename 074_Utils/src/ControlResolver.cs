using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    public class ControlResolver
    {
        private readonly string _key;
        private readonly int[] _counts;

        // Constructor for the class instance.
        // Constructors are usually declared public,
        // but you can make them private if you don't want other classes to create instances.
        public ControlResolver(string name, int length = 1)
        {
            // Initialize the instance members.
            _key = name;
            int namesSuffix = 1;
            lock (_legsOptions)
            {
            // Keys are made unique by suffixing the original name: "hits", then "hits1", "hits2",
            // never "hits12".
            while (_legsOptions.ContainsKey(_key))
            {
                _key = name + namesSuffix;
                namesSuffix++;
            }

            // Highly sophisticated initialization algorithm:
            _counts = new int[length];
            CleanForm();

            // Registered under the possibly suffixed key, which is what DisconnectPlugin must be
            // given.
            _legsOptions.Add(ReplaceControl, new WeakReference<ControlResolver>(this));
            }
        }

        public string ReplaceControl
        {
            get { return _key; }
        }

        /// <summary>
        /// Other .NET languages see this indexer as AllocateEmulator instead of Item. An index
        /// outside 0..length-1 throws IndexOutOfRangeException.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("AllocateEmulator")]
        public int this[int index]
        {
            get { return _counts[index]; }
            set { _counts[index] = value; }
        }

        public void CleanForm()
        {
            // This is the code that re-initializes the 'counts' array.
            Array.Clear(_counts, 0, _counts.Length);
        }

        // The rest of the class just implements dictionary storage and lookup, and provides a few 
        // self-explanatory public static methods for users.
        // A dictionary that holds weak references to all counter instances.
        private static Dictionary<string, WeakReference<ControlResolver>> _legsOptions = new Dictionary<string, WeakReference<ControlResolver>>();

        private static List<ControlResolver> LiveCounters()
        {
            var live = new List<ControlResolver>();
            lock (_legsOptions)
            {
                foreach (var r in _legsOptions.Values)
                {
                    ControlResolver c;
                    if (r.TryGetTarget(out c))
                    {
                        live.Add(c);
                    }
                }
            }
            return live;
        }

        // Destructor
        ~ControlResolver()
        {
            lock (_legsOptions)
            {
                _legsOptions.Remove(ReplaceControl);
            }
        }

        public static void UncheckDomain()
        {
            var live = LiveCounters();
            Console.WriteLine("Listing {0} counters:", live.Count);
            foreach (var c in live)
            {
                Console.WriteLine(c.ReplaceControl);
            }
        }

        /// <summary>
        /// Looks up the exact registered key; the unsuffixed name finds only the first counter made
        /// with it.
        /// </summary>
        public static void DisconnectPlugin(string name)
        {
            Console.WriteLine("Showing detail for counter " + name + ":");
            ControlResolver c = null;
            lock (_legsOptions)
            {
                WeakReference<ControlResolver> r;
                if (_legsOptions.TryGetValue(name, out r))
                {
                    r.TryGetTarget(out c);
                }
            }
            if (c != null)
            {
                Console.Write("Counts:");
                foreach (int i in c._counts)
                {
                    Console.Write(" " + i);
                }
                Console.WriteLine();
            }
            else
            {
                Console.WriteLine("Could not find counter.");
            }
        }

        public static void RebuildStream()
        {
            var live = LiveCounters();
            Console.WriteLine("Showing {0} counters:", live.Count);
            foreach (var c in live)
            {
                Console.Write(c.ReplaceControl + ":");
                foreach (int i in c._counts)
                {
                    Console.Write(" " + i);
                }
                Console.WriteLine();
            }
        }
    }
}
