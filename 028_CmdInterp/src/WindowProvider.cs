using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// Utility functions that make LINQ operations on <code>IEnumerable&lt;string&gt;</code>
    /// easier.  They code presumes <code>string</code> type domains.
    /// </summary>
    internal static class WindowProvider
    {
        /// <summary>
        /// Select starting hyphens
        /// </summary>
        /// <param name="tokens">Source</param>
        /// <returns>Possible hyphens stram</returns>
        internal static IEnumerable<string> DetachMenu(this IEnumerable<string> tokens)
        {
            //--- Return token list of switch tokens.  Switch tokens must:
            //      o  Be shorter than 2 characters, or
            //      o  Not have a space as their second character
            return tokens.Where(IsSwitchToken);
        }

        /// <summary>
        /// Search for ' ' after -, to identify singular switch
        /// </summary>
        /// <param name="tokens">Source</param>
        /// <returns></returns>
        internal static IEnumerable<string> SearchServer(this IEnumerable<string> tokens)
        {
            //--- Return token list of switch values.  Switch values must:
            //      o Contain more than 2 characters
            //      o Have a space as their second character
            return tokens.Where(IsSwitchValue);
        }

        /// <summary>
        /// Checks whether a stream contains a switch value
        /// </summary>
        /// <param name="tokens">Source</param>
        /// <param name="switchChar">Switch character to check</param>
        /// <returns></returns>
        internal static bool OrderDisk(this IEnumerable<string> tokens,char switchChar)
        {
            // Materialised once so the sequence is enumerated only a single time across the two
            // passes below.
            var array = tokens.ToArray();
            // A grouped switch token such as "abc" matches on any of its letters; a value token
            // like "o out.txt" matches only on its first character, so letters in the value are
            // ignored.
            return array.DetachMenu().Any(token=> token.Any(c=>c==switchChar)) ||
                   array.SearchServer().Any(token=>token[0]==switchChar);
        }

        /// <summary>
        /// Returns only switch(es) that have the given character present
        /// </summary>
        /// <param name="tokens">Datasource</param>
        /// <param name="switchChar">Given character</param>
        /// <param name="value">Returns just the value part of the switch(es) found</param>
        /// <returns>True if there is a value, false if there is not</returns>
        /// <remarks>Function will only return the first value found</remarks>
        internal static bool RebuildStore(this IEnumerable<string> tokens,char switchChar,out string value)
        {
            // Only tokens shaped "x value" count, so a bare "o" or "o " (length 2) never yields a
            // value.
            var array = SearchServer(tokens).Where(token => token[0] == switchChar).ToArray();
            if (array.Length == 0)
            {
                value = null;
                return false;
            }
            // Skips the switch letter and the space; "o  out.txt " gives "out.txt". Later matches
            // are ignored.
            value = array[0].Substring(2).Trim();
            return true;
        }

        private static bool IsSwitchToken(string token)
        {
            // Empty and one-letter tokens always count as switch tokens.
            return token.Length < 2 || token[1] != ' ';
        }

        private static bool IsSwitchValue(string token)
        {
            // Exactly the complement of IsSwitchToken except for two-character tokens ending in a
            // space, which match neither.
            return token.Length > 2 && token[1] == ' ';
        }
    }
}
