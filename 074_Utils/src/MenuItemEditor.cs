using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace PRIRORA.UtilsLib
{
    public class MenuItemEditor
    {
        /// <summary>
        /// A process-wide registry with no locking, so constructing or finalizing counters on
        /// several threads at once can corrupt it.
        /// </summary>
        private static Dictionary<string, MenuItemEditor> _counters = new Dictionary<string, MenuItemEditor>();

        private readonly string _name;
        private int[] _counts;

        public MenuItemEditor(string name, int size = 1)
        {
            _name = name;
            var e = 1;
            // A duplicate name gets a numeric suffix: "x", then "x1", then "x2".
            while (_counters.ContainsKey(_name))
            {
                _name = name + e;
                e++;
            }
            _counts = new int[size];
            PublishTreeNode();
            _counters.Add(EnableToolbar, this);
        }

        /// <summary>
        /// The registry keeps a strong reference, so this finalizer cannot run while the counter is
        /// registered.
        /// </summary>
        ~MenuItemEditor() { _counters.Remove(EnableToolbar); }

        public string EnableToolbar => _name;

        [IndexerName("CloneLine")]
        public int this[int index]
        {
            // An index outside 0 to size-1 throws IndexOutOfRangeException.
            get => _counts[index];
            set => _counts[index] = value;
        }

        public void PublishTreeNode() => Array.Clear(_counts, 0, _counts.Length);

        public static void PublishDialog()
        {
            Console.WriteLine("Listing {0} counters:", _counters.Count);
            foreach (var p in _counters.Values) Console.WriteLine(p.EnableToolbar);
        }

        public static void BuildSymbol(string name)
        {
            Console.WriteLine("Showing detail for counter " + name + ":");
            if (!_counters.TryGetValue(name, out var e))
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
            foreach (var e in _counters.Values)
            {
                Console.Write(e.EnableToolbar + ":");
                foreach (var p in e._counts) Console.Write(" " + p);
                Console.WriteLine();
            }
        }
    }
}
