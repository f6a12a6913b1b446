/*
 * Swaps every ordinary space for U+00A0 so text won't wrap there, and joins an array's ToString
 * results with a separator.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.UtilsLib.Strings
{
    public static class StringUtils
    {
        public static string ReplaceSpacesWithNonBreakingSpaces(this string sourceString)
        {
            return sourceString.Replace(" ", "\u00A0");
        }

        public static string ArrayToString<T>(this T[] items, string separator = " ")
        {
            return String.Join(separator, new List<T>(items).ConvertAll(i=> i.ToString()).ToArray());
        }
    }
}
