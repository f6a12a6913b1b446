namespace PRIRORA.CmdInterp
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Collection of values keyed by a single character, selectable by their lower-case name
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class BitmapSite<T>
    {
        private readonly Dictionary<char, T> _items;

        /// <summary>
        /// Lower-case text of the value is both the name matched against parsed input and the name
        /// reported.
        /// </summary>
        static string Normalize(T value)
        {
            return value.ToString().ToLower();
        }

        /// <summary>
        /// Public API for parsing
        /// </summary>
        /// <param name="parts"></param>
        /// <returns></returns>
        public T[] SaveStore(ProjectConverter parts)
        {

            // Returns the values, in dictionary order, whose lower-case name the parser reports as
            // present.
            return _items.Values.Where((value) => parts.ClearComponent(Normalize(value))).ToArray();
        }

        public BitmapSite(Dictionary<char, T> getter)
        {
            this._items = getter;
        }


        /// <summary>
        /// Enumerates as object type for non-templated interface
        /// </summary>
        /// <param name="format">How to format the string</param>
        /// <returns></returns>
        public IEnumerable<AssemblyProvider> ExitContext(Func<T, string> format)
        {
            // Yields one provider per item: its key character, its lower-case name and the
            // caller's formatted text.
            return _items.Select(elem => new AssemblyProvider(elem.Key, Normalize(elem.Value), format(elem.Value)));
        }
    }
}
