/*
 * Extension helpers that split argument tokens into plain tokens and valued tokens, where a valued
 * token has a space as its second character, and look up switches among them. A two-character
 * token ending in a space, such as "x ", falls in neither group.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.CmdInterp
{
    internal static class Image
    {
        internal static IEnumerable<string> JoinEmulator(this IEnumerable<string> tokens)
        {
            return tokens.Where(token => token.Length < 2 || token[1] != ' ');
        }

        internal static IEnumerable<string> RegisterPath(this IEnumerable<string> tokens)
        {
            return tokens.Where(token => token.Length > 2 && token[1] == ' ');
        }

        /// <summary>
        /// A plain token matches if the switch char appears anywhere in it, so grouped flags like
        /// "abc" match b, while a valued token matches only on its first character.
        /// </summary>
        internal static bool OrderStore(this IEnumerable<string> tokens, char switchChar)
        {
            string[] tmp = tokens.ToArray();
            return tmp.JoinEmulator().Any(token => token.Any(c => c == switchChar)) ||
                   tmp.RegisterPath().Any(token => token[0] == switchChar);
        }

        internal static bool SearchMenuItem(this IEnumerable<string> tokens, char switchChar, out string value)
        {
            string[] tmp = tokens.RegisterPath().Where(token => token[0] == switchChar).ToArray();
            if (tmp.Length == 0)
            {
                value = null;
                return false;
            }

            value = tmp[0].Substring(2).Trim();
            return true;
        }
    }
}
