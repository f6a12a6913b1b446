/*
 * Extension methods sort option strings: a string whose second character is a space carries a
 * value after its leading flag letter, and any other string counts as a run of flag letters.
 * HasOption checks both kinds for a flag, and TryGetOptionValue reads the value that follows one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace PRIRORA.CmdInterp
{
    internal static class Utils
    {
        internal static IEnumerable<string> WithoutValues(this IEnumerable<string> options) =>
            options.Where(option => option.Length < 2 || option[1] != ' ');

        /// <summary>
        /// A two-character string such as "a " passes neither this filter nor WithoutValues.
        /// </summary>
        internal static IEnumerable<string> WithValues(this IEnumerable<string> options) =>
            options.Where(option => option.Length > 2 && option[1] == ' ');


        internal static bool HasOption(this IEnumerable<string> options, char flag)
        {
            bool IsFlag(char character) => character == flag;
            bool StartsWithFlag(string option) => option[0] == flag;

            // Materialised so the two filters do not enumerate the source twice.
            var optionArray = options.ToArray();
            // In a flag run such as "xvf", any position matches; in a value option, only the first
            // character does.
            return optionArray.WithoutValues().Any(
                       option => option.Any(IsFlag)) ||
                   optionArray.WithValues()
                       .Any(StartsWithFlag);
        }

        internal static bool TryGetOptionValue(this IEnumerable<string> options, char flag,
            out string value)
        {
            bool StartsWithFlag(string option) => option[0] == flag;

            var matches = options.WithValues()
                .Where(StartsWithFlag)
                .ToArray();

            if (matches.Length == 0)
                {
                    value = null;
                    return false;
                }

            // Drop the option letter and its separator, then trim surrounding white-space.
            value = matches[0]
                .Substring(2)
                .Trim();
            return true;
        }
    }
}
