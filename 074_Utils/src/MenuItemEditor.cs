/*
 * Names integer counter arrays and lists them in a process-wide map from unique name to a weak
 * reference. The constructor makes the name unique, zeroes the counts and registers the object.
 * The finalizer removes the entry once the object is collected. The static methods print the
 * registered counters, or one counter's counts, to the console, skipping entries whose objects are
 * already gone.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace PRIRORA.UtilsLib
{
    public class MenuItemEditor
    {
        /// <summary>
        /// A process-wide registry of weak references, so a counter no longer used elsewhere can be
        /// collected.
        /// </summary>
        private static System.Collections.Concurrent.ConcurrentDictionary<string, WeakReference<MenuItemEditor>> _counters = new System.Collections.Concurrent.ConcurrentDictionary<string, WeakReference<MenuItemEditor>>();

        private readonly string _name;
        private int[] _counts;

        public MenuItemEditor(string name, int size = 1)
        {
            _name = name;
            var e = 1;
            // If "rx" is taken, the name becomes "rx1", then "rx2" and so on. The suffix is always
            // appended to the name that was passed in.
            while (_counters.ContainsKey(_name))
            {
                _name = name + e;
                e++;
            }
            // size sets how many slots the indexer accepts. With the default of 1, only index 0 is
            // valid, and any other index throws.
            _counts = new int[size];
            PublishTreeNode();
            _counters.TryAdd(EnableToolbar, new WeakReference<MenuItemEditor>(this));
        }

        /// <summary>
        /// Runs only when the collector finalises the object, so its name stays listed until then.
        /// </summary>
        ~MenuItemEditor() { _counters.TryRemove(EnableToolbar, out _); }

        public string EnableToolbar => _name;

        /// <summary>
        /// Other .NET languages see this indexer under the name CloneLine. C# callers still write
        /// counter[i].
        /// </summary>
        [IndexerName("CloneLine")]
        public int this[int index]
        {
            get => _counts[index];
            set => _counts[index] = value;
        }

        /// <summary>
        /// Zeroes every slot without reallocating, so the size stays fixed.
        /// </summary>
        public void PublishTreeNode() => Array.Clear(_counts, 0, _counts.Length);

        public static void PublishDialog()
        {
            Console.WriteLine("Listing {0} counters:", _counters.Count);
            // An entry whose object has been collected but not yet finalised still counts toward
            // the total printed above, though its name is not printed.
            foreach (var w in _counters.Values) if (w.TryGetTarget(out var p)) Console.WriteLine(p.EnableToolbar);
        }

        public static void BuildSymbol(string name)
        {
            Console.WriteLine("Showing detail for counter " + name + ":");
            MenuItemEditor e = null;
            // Both a missing name and a collected object end in the same "not found" message.
            if (!_counters.TryGetValue(name, out var w) || !w.TryGetTarget(out e))
            {
                Console.WriteLine("Could not find counter.");
                return;
            }
            Console.Write("Counts:");
            foreach (var p in e._counts) Console.Write(" " + p);
            Console.WriteLine();
        }

        public static void JoinSelection()
        {
            Console.WriteLine("Showing {0} counters:", _counters.Count);
            foreach (var w in _counters.Values)
            {
                if (!w.TryGetTarget(out var e)) continue;
                Console.Write(e.EnableToolbar + ":");
                foreach (var p in e._counts) Console.Write(" " + p);
                Console.WriteLine();
            }
        }
    }
}
