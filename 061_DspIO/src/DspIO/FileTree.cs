/*
 * Formats DSP items as their domain name padded to a shared width, followed by the DSP object in
 * parentheses, so lists line up in a column. The static overload measures the longest name and
 * formats every item with that width.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.RoutingEngine;

namespace DspIO
{
    internal class FileTree
    {
        private ushort justification;

        public FileTree() { }

        public ushort Justification
        {
            get { return justification; }
            set { justification = value; }
        }

        public string RebuildNode<T>(MenuItemList<T> item)
            where T : class, MemoryPaneSite
        {
            string name = item.DomainName.ToString();
            // Example: width 10 and name "abc" give 7 spaces, producing "abc", 7 spaces, then "
            // (obj)". Names at or above the width get no padding.
            int padding = this.Justification - name.Length;
            string spaces = padding > 0 ? new string(' ', padding) : string.Empty;

            return String.Format("{0}{1} ({2})", name, spaces, item.DspObject);
        }

        public static IEnumerable<string> RebuildNode<T>(IList<MenuItemList<T>> items)
            where T : class, MemoryPaneSite
        {
            string longest = items.Select(DetachMenu).RebuildNode();
            FileTree tree = new FileTree { Justification = (ushort)longest.Length };

            return items.Select(tree.RebuildNode);
        }

        private static string DetachMenu<T>(MenuItemList<T> item)
            where T : class, MemoryPaneSite
        {
            return item.DomainName.ToString();
        }
    }
}
