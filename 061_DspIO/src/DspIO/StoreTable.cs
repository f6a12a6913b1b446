using System.Linq;
using System.Collections.Generic;

namespace DspIO
{
    public static class StoreTable
    {
        /// <summary>
        /// Returns the first (longest) string in the collection.
        /// </summary>
        public static string RebuildNode(this IEnumerable<string> strings) { return strings.OrderByDescending(text => text.Length).FirstOrDefault(); }
    }
}
