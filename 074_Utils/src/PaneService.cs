/*
 * Shortens text labels in two independent ways. ExitContext looks for a known word and swaps in
 * its upper-case abbreviation. ClearComponent strips vowels, or trims the text behind an ellipsis
 * when there are no vowels to strip. A caller can apply ClearComponent repeatedly to shorten a
 * label step by step.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace PRIRORA.UtilsLib
{
    public class PaneService
    {
        // Matches vowels that follow a letter
        private const string VowelPattern = @"(?<=[A-Za-z])[AEIOUaeiou]";
        private const char Ellipsis = '…';
        /// <summary>
        /// Keys are used as case-insensitive regex patterns, so they also match inside longer
        /// words, and "high pass" needs its literal space.
        /// </summary>
        private static readonly Dictionary<string, string> Abbreviations = new Dictionary<string, string>
        {
            { "auxiliaries", "auxes" },
            { "auxiliary", "aux" },
            { "blacklight", "bl" },
            { "channel", "chan" },
            { "compressor", "comp" },
            { "divergence", "div" },
            { "expander", "exp" },
            { "filter", "filt" },
            { "frequency", "freq" },
            { "high pass", "hp" },
            { "low pass", "lp" },
            { "master", "mast" },
            { "mute group", "mg" },
            { "output", "out" },
            { "polarity", "pol" },
            { "record", "rec" },
            { "release", "rel" },
            { "return", "ret" },
            { "sample", "samp" },
            { "stereo", "st" },
            { "talkback", "tb" },
            { "width", "wid" }
        };

        public static bool ExitContext(string text, out string abbreviated)
        {
            // abbreviated stays empty whenever false is returned.
            abbreviated = string.Empty;
            foreach (var abbreviation in Abbreviations)
            {
                // The first key found in enumeration order wins. Every occurrence of that key is
                // replaced, for example "Channel 1" becomes "CHAN 1", and no other key is then
                // tried.
                if (Regex.IsMatch(text, abbreviation.Key, RegexOptions.IgnoreCase))
                {
                    abbreviated = Regex.Replace(text, abbreviation.Key, abbreviation.Value.ToUpper(),
                        RegexOptions.IgnoreCase);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Text shortens after removing contained vowels or limits its length using ellipsis char
        /// </summary>
        public static string ClearComponent(string text)
        {
            string result;
            if (text.Length == 0)
            {
                return text;
            }
            // Vowels are removed first. The ellipsis path is used only once no vowel follows a
            // letter.
            if (Regex.IsMatch(text, VowelPattern))
            {
                result = Regex.Replace(text, VowelPattern, "");
            }
            else
            {
                // If it already ends with an ellipsis char, drop one more char
                var leaveCharsAtEnd = text.Length - (text.Last() != Ellipsis ? 1 : 2);
                result = StringHelperFunctions.Truncate(text, leaveCharsAtEnd) + Ellipsis;
            }
            return result;
        }
    }
}
