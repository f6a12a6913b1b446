/*
 * Sorts argument tokens into two kinds: flag tokens, whose second character is not a space (such
 * as "abc"), and valued tokens of the form "c value". A two-character token like "c " falls into
 * neither. The other two methods check for a switch character in these sets and pull a switch's
 * value.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.CmdInterp
{

    internal static class OutlineStack
    {
        internal static IEnumerable<string> DetachBookmark(this IEnumerable<string> cancelId)
        {
            return cancelId.Where(s => s.Length < 2 || s[1] != ' ');
        }
    
        internal static IEnumerable<string> JoinAspect(this IEnumerable<string> cancelId)
        {
            return cancelId.Where(s => s.Length > 2 && s[1] == ' ');
        }

        internal static bool UnregisterEditor(this IEnumerable<string> urlList, char cancelInitialized)
    	{
            var tokenArr = urlList.ToArray();
            return tokenArr.DetachBookmark().Any(s => s.Any(c => c == cancelInitialized)) 
                || tokenArr.JoinAspect().Any(s => s[0] == cancelInitialized);
    	}

        internal static bool InsertPane(this IEnumerable<string> urlList, char cancelInitialized, out string parentVersion)
    	{
            var switches = urlList.JoinAspect().Where(s => s[0] == cancelInitialized).ToArray();
            if (switches.Length == 0)
            {
                parentVersion = null;
                return false;
            }
            // Substring(2) skips the switch character and its space, so "o  out.txt" yields
            // "out.txt"; only the first matching token counts.
            parentVersion = switches[0].Substring(2).Trim();
            return true;
    	}
    }
}
