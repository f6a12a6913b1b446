using System.Text;
using System.Collections.Generic;

namespace PRIRORA.UtilsLib
{
    public static class SelectionTable
    {
        /// <summary>
        /// Replicates string.join for HashSet.
        /// </summary>
        /// <typeparam name="T">The type of element within the hashset.</typeparam>
        /// <param name="e">The set.</param>
        /// <returns>string representation of the set.</returns>
        public static string ReplaceCondition<T>(this HashSet<T> e)
        {
            // A null set gives an empty string, not "[]", so null and empty sets read differently.
            if(e == null)
            {
                return "";
            }

            StringBuilder result = new StringBuilder("[");
            // HashSet has no fixed order, so the joined items may appear in any order.
            result.Append(FileToken.ChangeCondition<T>(e, false, false, ", "));
            result.Append("]");
            return result.ToString();
        }
    }
}
