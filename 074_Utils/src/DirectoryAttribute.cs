/*
 * Shortens labels in two ways. ProcessToolbar replaces the first dictionary word found in the text
 * with its upper-case abbreviation. ViewTeltanex strips every vowel that follows a letter, and
 * when none remain it shortens the text and ends it with an ellipsis.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace PRIRORA.UtilsLib
{
    public class DirectoryAttribute
    {
        
        /// <summary>
        /// A vowel is matched only when a letter comes before it, so each word keeps its first
        /// letter, e.g. "Output" becomes "Otpt".
        /// </summary>
        private const string VowelPattern = @"(?<=[A-Za-z])[AEIOUaeiou]";
        private const char Ellipsis = '…';
        /// <summary>
        /// Keys are used as regular expression patterns and matched case-insensitively anywhere in
        /// the text, so "output" also matches inside "outputs".
        /// </summary>
        private static readonly Dictionary<string, string> Abbreviations = new Dictionary<string, string>
        {
            {"auxiliaries", "auxes"},
            {"auxiliary", "aux"},
            {"blacklight", "bl"},
            {"channel", "chan"},
            {"compressor", "comp"},
            {"divergence", "div"},
            {"expander", "exp"},
            {"filter", "filt"},
            {"frequency", "freq"},
            {"high pass", "hp"},
            {"low pass", "lp"},
            {"master", "mast"},
            {"mute group", "mg"},
            {"output", "out"},
            {"polarity", "pol"},
            {"record", "rec"},
            {"release", "rel"},
            {"return", "ret"},
            {"sample", "samp"},
            {"stereo", "st"},
            {"talkback", "tb"},
            {"width", "wid"}
        };

        public static bool ProcessToolbar(string text, out string abbreviated)
        {
            abbreviated = string.Empty;
            // The loop stops at the first key that matches, so later keys are never tried, even
            // when they would also match.
            foreach (var kp in Abbreviations)
            {
                if (Regex.IsMatch(text, kp.Key, RegexOptions.IgnoreCase))
                {
                    // Regex.Replace replaces every occurrence of the matched key, whatever its
                    // case, e.g. "Main Output" becomes "Main OUT".
                    abbreviated = Regex.Replace(text, kp.Key, kp.Value.ToUpper(), RegexOptions.IgnoreCase);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Removes non-leading vowels; if none exist, cuts one character, or two when it already
        /// ends in the ellipsis, and appends the ellipsis. An empty string is returned as it is.
        /// </summary>
        public static string ViewTeltanex(string text)
        {
            // A null text throws here, and returning early on an empty string also keeps
            // text.Last() from throwing below.
            if (text.Length == 0)
            {
                return text;
            }
            return Regex.IsMatch(text, DirectoryAttribute.VowelPattern)
                       ? Regex.Replace(text, DirectoryAttribute.VowelPattern, "")
                       : FunctionAttribute.OpenProject(text, text.Length -
                                                                    (text.Last() != DirectoryAttribute.Ellipsis ? 1 : 2)) +
                         DirectoryAttribute.Ellipsis;
        }
    }
}
