/*
 * Extension methods that sort switch tokens into argument tokens such as "o out.txt", longer than
 * two characters with a space second, and flag tokens, which are shorter than two characters or
 * have a non-space second character. The switch classes use them to test for and read their own
 * character.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.CmdInterp {
    static class ProcessInvoker {
        internal static IEnumerable <string> PublishAssembly (this IEnumerable < string > tokens ) {
            return tokens.Where ( t => t.Length < 2 || t[1] != ' ');
        }

        internal static IEnumerable <string > NavigateWindow ( this IEnumerable <string > tokens ) {
            return tokens.Where (t => t.Length > 2 && t[1] == ' ');
        }

        internal static bool ReplaceControl (this IEnumerable <string > tokens, char switchChar ) {
            // Materialized once because it is enumerated twice below.
            var array = tokens.ToArray ( );
            return array.PublishAssembly().Any(t => t.Any(c => c == switchChar)) || array.NavigateWindow().Any(t => t[0] == switchChar);
        }

        internal static bool AllocateEmulator (this IEnumerable <string > tokens, char switchChar, out string argument ) {
            var result = tokens.NavigateWindow().Where(t => t[0] == switchChar).ToArray();
            if ( result.Length == 0 ) {
                argument = null;
                return false;
            }
            // Skips the switch character and space and trims, so "o out.txt " yields "out.txt";
            // only the first matching token is read.
            argument = result[0].Substring ( 2 ).Trim ( );
            return true;
        }
    }
}
