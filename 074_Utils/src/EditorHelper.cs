using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;


namespace PRIRORA.UtilsLib
{
    /// <summary>
    ///     Helper class to manage the algorithm to abbreviate text.
    /// </summary>
    public class EditorHelper
    {
        /// <summary>
        /// The lookbehind keeps a vowel that follows no letter, such as a leading one. For example
        /// "Input" becomes "Inpt".
        /// </summary>
        private const string VowelPattern = "(?<=[A-Za-z])[AEIOUaeiou]";
        private const char Ellipsis = '…';
        /// <summary>
        ///     Collection of words to change to there abbreviation.
        /// </summary>
        private static readonly Dictionary<string, string> Abbreviations = new Dictionary<string, string>
        {
            {"auxiliaries", "auxes" },
            {"auxiliary", "aux" },
            {"blacklight", "bl" },
            {"channel", "chan" },
            {"compressor", "comp" },
            {"divergence", "div" },
            {"expander", "exp" },
            {"filter", "filt" },
            {"frequency", "freq" },
            {"high pass", "hp" },
            {"low pass", "lp" },
            {"master", "mast" },
            {"mute group", "mg" },
            {"output", "out" },
            {"polarity", "pol" },
            {"record", "rec" },
            {"release", "rel" },
            {"return", "ret" },
            {"sample", "samp" },
            {"stereo", "st" },
            {"talkback", "tb" },
            {"width", "wid" },
        };

        /// <summary>
        ///     Abbreviate text that will abbreviate the string by localized udnerstanding.
        /// </summary>
        /// <param name="text">The string to abbreviate.</param>
        /// <param name="abbreviation">The abbreviated string, or empty when nothing was abbreviated.</param>
        /// <returns>True when a word was abbreviated.</returns>
        public static bool TryAbbreviate(string text, out string abbreviation)
        {
            abbreviation = string.Empty;

            // Dictionary enumeration order is unspecified, and only the first key that matches is
            // replaced. Keys are used as regex patterns and match inside longer words, so "Channel
            // 1" becomes "CHAN 1".
            foreach (KeyValuePair<string, string> x in Abbreviations)
            {
                if (Regex.IsMatch(text, x.Key, RegexOptions.IgnoreCase))
                {
                    // Every occurrence of the matched key is replaced, and the abbreviation is
                    // upper-cased.
                    abbreviation = Regex.Replace(text, x.Key, x.Value.ToUpper(), RegexOptions.IgnoreCase);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        ///     Removes any localized vowels and reduces the string by addin an ellipse on the tail end if permitted.
        /// </summary>
        /// <param name="text">The string to shorten.</param>
        /// <returns>The shortened string.</returns>
        public static string Shorten(string text)
        {
            string e;
            if (text.Length == 0)
            {
                return text;
            }
            // Shortening is tried in two ways: vowel removal comes first, and trimming is used
            // only when no vowel follows a letter.
            if (Regex.IsMatch(text, VowelPattern))
            {
                // remove extra vowels
                e = Regex.Replace(text, VowelPattern, "");
            }
            else
            {
                // reduce the end of the string by one character and add an ellipse

                e = StringHelperFunctions.Truncate(text, text.Length - (text.Last() != 8230 ? 1 : 2)) + Ellipsis;
            }

            // 8230 is the code of '…'. A string that already ends with it loses that too, so the
            // ellipsis is never doubled. An empty string is returned as it is.
            return e;
        }
    }
}
