/*
 * Sorts string entries into flag groups and option-value entries, the latter being an option
 * character, a space and a value, then checks whether an option occurs or reads its first value.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.CmdInterp
{
    internal static class Aspect
    {
        /// <summary>
        /// Entries shorter than two characters count as flag groups.
        /// </summary>
        internal static IEnumerable<string> ProcessPlugin(this IEnumerable<string> entries) =>
            entries.Where(entry => entry.Length < 2 || entry[1] != ' ');

        /// <summary>
        /// An entry such as "x " of length two belongs to neither set.
        /// </summary>
        internal static IEnumerable<string> DisconnectNetwork(this IEnumerable<string> entries) => entries.Where(entry => entry.Length > 2 && entry[1] == ' ');

        internal static bool ReplaceControl(this IEnumerable<string> entries, char option)
        {
            // Materialised once so both filters enumerate the same items.
            var items = entries.ToArray();
            return ProcessPlugin(items).Any(entry => entry.Any(c => c == option)) ||
                DisconnectNetwork(items).Any(entry => entry[0] == option);
        }

        internal static bool LoadCondition(this IEnumerable<string> entries, char option, out string value)
        {
            var items = DisconnectNetwork(entries).Where(entry => entry[0] == option).ToArray();
            if (items.Length == 0)
            {
                value = null;
                return false;
            }
            // The first match wins; "o  a.txt " yields "a.txt".
            value = items[0].Substring(2).Trim();
            return true;
        }
    }
}
