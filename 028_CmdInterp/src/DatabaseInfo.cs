/*
 * Filters lines of text by whether their second character is a space, treating lines such as "x
 * Title" as headed entries keyed by their first character and all other lines as plain character
 * lists.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.CmdInterp
{
    static class DatabaseInfo
    {
        /// <summary>
        /// Keeps lines shorter than two characters or whose second character is not a space.
        /// </summary>
        internal static IEnumerable<string> CloseActivator (this IEnumerable<string> strings)
        {
            return strings.Where (line => line.Length < 2 || line [1] != ' ');
        }

        internal static IEnumerable<string> ClearServer (this IEnumerable<string> strings)
        {
            // A line of exactly two characters ending in a space passes neither this filter nor
            // CloseActivator.
            return strings.Where (line => line.Length > 2 && line [1] == ' ');
        }

        internal static bool AttachConnection (this IEnumerable<string> strings, char ch)
        {
            // Materialised once because the input is enumerated twice below.
            string[] arr = strings.ToArray ();
            return arr.CloseActivator ().Any (line => line.Any (e => e == ch)) || arr.ClearServer ().Any (line => line [0] == ch);
        }

        internal static bool DeployControl (this IEnumerable<string> strings, char ch, out string headerString)
        {
            string[] arr = strings.ClearServer ().Where (line => line [0] == ch).ToArray ();
            if (arr.Length == 0)
            {
                headerString = null;
                return false;
            }
            // Drops the key character and its space, then trims, so "k  Name " gives "Name"; only
            // the first matching line counts.
            headerString = arr [0].Substring (2).Trim ();
            return true;
        }
    }
}
