/*
 * Holds a char-keyed table of items and offers two views of it, both using each item's lowercased
 * ToString as its name. One view filters items by asking a StreamStack about that name; the other
 * pairs each key and name with caller-supplied text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.CmdInterp
{
    public class MenuItemStream<T>
    {
        private readonly Dictionary<char, T> items;

        public MenuItemStream(Dictionary<char, T> items)
        {
            this.items = items;
        }

        private static string Format(T item)
        {
            return item.ToString().ToLower();
        }


        /// <summary>
        /// An item is kept only when stack.HideActivity returns true for its lowercased name.
        /// </summary>
        public T[] JoinEmulator(StreamStack stack)
        {
            return items.Values.Where((item) =>
            {
                return stack.HideActivity(Format(item));
            }).ToArray();
        }


        /// <summary>
        ///     Describes every entry by its key, its name and the text given by <paramref name="describe"/>.
        /// </summary>
        /// <param name="describe"></param>
        public IEnumerable<VectorFactory> RegisterPath(Func<T, string> describe)
        {
            // One VectorFactory is produced per entry, in the dictionary's enumeration order.
            return from entry in items
                   let item = entry.Value
                   select new VectorFactory(entry.Key, Format(item), describe(item));
        }
    }
}
