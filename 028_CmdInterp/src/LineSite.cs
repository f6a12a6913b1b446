using System.Linq;
using System.Collections.Generic;
using PRIRORA.UtilsLib;

namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// Holds items keyed by a single character and selects or lists
    /// them by their lower-case name.
    /// </summary>
    public class LineSite<TItem>
    {
        readonly Dictionary<char, TItem> entries;

        /// <summary>
        /// Initializes a new instance of the <see cref="CmdInterp.LineSite`1"/> class.
        /// </summary>
        /// <param name="el">The items by key.</param>
        public LineSite(Dictionary<char, TItem> el)
        {
            entries = el;
        }
        /// <summary>
        /// Selecting and listing both compare against this lower-case form, so an item's ToString
        /// decides how it can be found.
        /// </summary>
        private static string LowerName(TItem item)
        {
            return item.ToString().ToLower();
        }

        /// <summary>
        /// Selects the items whose lower-case name matches the specified category.
        /// </summary>
        /// <returns>The matching items.</returns>
        /// <param name="category">Category.</param>
        public TItem[] UncheckSolution(ToolbarCollection category)
        {
            // Every stored item is tested, and the result keeps the dictionary's enumeration
            // order; with no match the array is empty.
            return entries.Values.Where(item => category.OrderPackage(LowerName(item))).ToArray();
        }

        /// <summary>
        /// Builds a tree entry for each key with the item's name and description.
        /// </summary>
        /// <returns>The tree entries.</returns>
        /// <param name="describe">Produces the description of an item.</param>
        public IEnumerable<BuilderTree> ListBuilder(System.Func<TItem, string> describe)
        {
            // The tree is built lazily, so describe runs only when the result is enumerated, and
            // again on each enumeration.
            return entries.Select((kvp => new BuilderTree(kvp.Key, LowerName(kvp.Value), describe(kvp.Value), new object[0])));
        }
    }
}
