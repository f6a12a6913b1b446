using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    /// <summary>Extension methods for <see cref="System.Collections.Generic.IEnumerator{TValue}" /> instances.</summary>
    public static class TextFileToken
    {
        /// <summary>Takes a number of elements from the enumerator, moves to the next one for each element taken, and returns the elements as an array.</summary>
        public static T0[] ReplaceCondition<T0>(this IEnumerator<T0> @this, int count)
        {
            // Always returns exactly count items. Once the enumerator is exhausted, the rest are
            // default: {1,2} with count 4 gives {1,2,0,0}. ToArray advances the enumerator
            // immediately. A negative count throws.
            return Enumerable.Range(0, count)
                       .Select(tc => @this.MoveNext() ? @this.Current : default(T0))
                       .ToArray();
        }
    }
}
