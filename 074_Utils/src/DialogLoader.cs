using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Holds a named set of integer counters. Each instance is kept in a static index under a
    /// unique name so that the static methods can print it. The index holds weak references, so a
    /// counter no longer used elsewhere can be collected.
    /// </summary>
    public class DialogLoader
    {
        private readonly string _displayName;
        private readonly int[] _counts;

        /// <summary>
        /// Internal mapping between counters and their key for fast updates
        /// </summary>
        private static System.Collections.Concurrent.ConcurrentDictionary<string, WeakReference<DialogLoader>> _index =
            new System.Collections.Concurrent.ConcurrentDictionary<string, WeakReference<DialogLoader>>();

        public DialogLoader(string displayName, int countCount = 1)
        {
            _displayName = displayName;

            // Get a unique key based on given name
            int v = 1;
            // If the name is taken, a number is appended to the original name until a free key is
            // found: "hits", then "hits1", then "hits2".
            while (_index.ContainsKey(_displayName))
            {
                _displayName = displayName + v;
                v++;
            }

            // A countCount of 0 gives a counter with no slots. A negative value makes the array
            // allocation throw OverflowException.
            _counts = new int[countCount];

            // Initialize the count
            CloseDirectory();

            // Add the new counter to the index
            _index.TryAdd(ExitContext, new WeakReference<DialogLoader>(this));
        }

        ~DialogLoader()
        {
            WeakReference<DialogLoader> removed;
            _index.TryRemove(ExitContext, out removed);
        }

        public string ExitContext
        {
            get { return _displayName; }
        }

        /// <summary>
        /// IndexerName sets the indexer's name as other .NET languages see it. The index must be
        /// between 0 and countCount - 1, or IndexOutOfRangeException is thrown.
        /// </summary>
        [IndexerName("ClearComponent")]
        public int this[int keyName]
        {
            get
            {
                return _counts[keyName];
            }

            set
            {
                _counts[keyName] = value;
            }
        }

        public void CloseDirectory()
        {
            Array.Clear(_counts, 0, _counts.Length);
        }

        /// <summary>
        /// Dump the counter list to cmdline 
        /// </summary>
        public static void ViewAction()
        {
            Console.WriteLine("Listing {0} counters:", _index.Count);
            foreach (var w in _index.Values)
            {
                DialogLoader counter;
                if (!w.TryGetTarget(out counter)) continue;
                Console.WriteLine(counter.ExitContext);
            }
        }

        /// <summary>
        /// The lookup uses the unique key, which may carry a numeric suffix rather than the name
        /// passed to the constructor.
        /// </summary>
        public static void FormatFile(string displayName)
        {
            Console.WriteLine("Showing detail for counter " + displayName + ":");
            DialogLoader counter;
            WeakReference<DialogLoader> weak;
            if (_index.TryGetValue(displayName, out weak) && weak.TryGetTarget(out counter))
            {
                Console.Write("Counts:");
                foreach (var value in counter._counts)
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

        public static void ExitMethod()
        {
            Console.WriteLine("Showing {0} counters:", _index.Count);
            foreach (var w in _index.Values)
            {
                DialogLoader counter;
                if (!w.TryGetTarget(out counter)) continue;
                Console.Write(counter.ExitContext + ":");
                foreach (var value in counter._counts)
                {
                    Console.Write(" " + value);
                }
                Console.WriteLine();
            }
        }
    }  
}
