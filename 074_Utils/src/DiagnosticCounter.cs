using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// This class maintains a counter that can be hierarchical,
    /// with nested counter objects. Its primary use is for
    /// tracing the execution of the DCPC pipeline
    /// for analytical and debugging purposes. 
    /// </summary>
    /// <remarks>
    /// <para>This object is intended to be extremely fast, so
    /// there is no locking, and very little parameter checking.
    /// It should not be relied upon to maintain the name to
    /// counter mapping -- use the static methods to do that.</para>
    /// </remarks>
    public class DiagnosticCounter
    {
        /// <summary>
        /// The name can differ from the name passed in, because a numeric suffix is added on a
        /// clash.
        /// </summary>
        private readonly string _name;
        private int[] _counts;

        /// <summary>
        /// Initializes a new instance of the <see cref="DiagnosticCounter"/> class.
        /// </summary>
        /// <param name="name">Identifies the counter; a numeric suffix is appended
        /// if the name is already in use.</param>
        /// <param name="size">Can be >= 1. Size is the number of enclosed counters
        /// for this object.</param>
        public DiagnosticCounter(string name, int size = 1)
        {
            _name = name;
            int nameExt = 1;
            // The suffix starts at 1, so a second "x" becomes "x1" and a third becomes "x2".
            while (_counters.ContainsKey(_name))
            {
                _name = name + nameExt;
                nameExt++;
            }
            _counts = new int[size];
            Reset();
            _counters.TryAdd(Name, new WeakReference<DiagnosticCounter>(this));
        }

        /// <summary>
        /// Holds weak references, so a counter no longer used elsewhere can be collected.
        /// </summary>
        static System.Collections.Concurrent.ConcurrentDictionary<string, WeakReference<DiagnosticCounter>> _counters = new System.Collections.Concurrent.ConcurrentDictionary<string, WeakReference<DiagnosticCounter>>();

        /// <summary>
        /// Finalizes an instance of the <see cref="DiagnosticCounter"/> class.
        /// </summary>

        ~DiagnosticCounter()
        {
            WeakReference<DiagnosticCounter> removed;
            _counters.TryRemove(Name, out removed);
        }

        /// <summary>
        /// Gets the name of this object.
        /// </summary>
        public string Name => _name;

        /// <summary>
        /// Maintains count in one of the object's counters
        /// identified by index.
        /// </summary>
        /// <param name="index">Index of this counter; must be between zero and size - 1.</param>
        /// <value>Value of this counter.</value>
        [IndexerName("CountAt")]
        public int this[int index]
        {
            // There is no bounds check here; an index outside 0..size-1 throws
            // IndexOutOfRangeException.
            get
            {
                return _counts[index];
            }
            set
            {
                _counts[index] = value;
            }
        }

        /// <summary>
        /// Zero out all the embedded counters.
        /// </summary>
        public void Reset()
        {
            Array.Clear(_counts, 0, _counts.Length);
        }

        /// <summary>
        /// Write a list of all counter names to the console.
        /// </summary>
        public static void WriteList()
        {
            Console.WriteLine("Listing {0} counters:", _counters.Count);
            foreach (WeakReference<DiagnosticCounter> w in _counters.Values)
            {
                DiagnosticCounter counter;
                if (!w.TryGetTarget(out counter)) continue;
                Console.WriteLine(counter.Name);
            }

        }

        /// <summary>
        /// Write the counts of a single counter to the console.
        /// </summary>
        /// <param name="name">Name of counter.</param>
        public static void WriteCounter(string name)
        {
            Console.WriteLine("Showing detail for counter " + name + ":");
            DiagnosticCounter counter;
            WeakReference<DiagnosticCounter> weak;
            if (_counters.TryGetValue(name, out weak) && weak.TryGetTarget(out counter))
            {
                Console.Write("Counts:");
                foreach (int count in counter._counts)
                {
                    Console.Write(" " + count);
                }
                Console.WriteLine();
            }
            else
            {
                Console.WriteLine("Could not find counter.");
            }
        }

        /// <summary>
        /// Dumps counters to the console.
        /// </summary>
        public static void WriteCounters()
        {
            Console.WriteLine("Showing {0} counters:", _counters.Count);
            foreach (WeakReference<DiagnosticCounter> w in _counters.Values)
            {
                DiagnosticCounter counter;
                if (!w.TryGetTarget(out counter)) continue;
                Console.Write(counter.Name + ":");
                foreach (int count in counter._counts)
                {
                    Console.Write(" " + count);
                }
                Console.WriteLine();
            }
        }


    }
}
