using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// A read-only list of the given items with each item once: a repeat of an earlier item is
    /// left out, the order of the first occurrences kept.
    /// </summary>
    public class ReadOnlyDistinctCollection<T> : ReadOnlyCollection<T>
    {
        public ReadOnlyDistinctCollection(IEnumerable<T> items)
            : base(items.Distinct().ToList())
        {
        }
    }
}
