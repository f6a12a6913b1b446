/*
 * Shortens display strings. AbbreviateWords replaces the first dictionary word it finds anywhere
 * in the string with that word's short form in the requested case. RemoveVowels strips vowels that
 * follow a letter; when there are none, it cuts the end of the string and marks the cut with an
 * ellipsis.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace PRIRORA.UtilsLib.Strings
{
    public static class StringCompactLibrary
    {
        /// <summary>
        /// The lookbehind keeps a vowel that starts a word: "Output Level" becomes "Otpt Lvl".
        /// </summary>
        private const string VowelsAfterAnotherLetter = "(?<=[A-Za-z])[AEIOUaeiou]";
        private const char TerminatingChar = '…';

        /// <summary>
        /// Keys are used as regular expressions and matched case-insensitively as substrings, so
        /// "Returned" matches "return" and becomes "RETed" in upper case.
        /// </summary>
        private static readonly Dictionary<string, string> s_dictionary = new Dictionary<string, string> {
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
            {"width", "wid"},
        };

        /// <summary>
        /// Only one key is applied, in all its occurrences, and other words stay as they are:
        /// "Channel 2 channel" with UpperInvariant gives "CHAN 2 CHAN". abbreviation is empty
        /// whenever false is returned.
        /// </summary>
        public static bool AbbreviateWords(string displayString, out string abbreviation, AbbreviationInvariantCaseEquivalent invariantCaseEquivalent = AbbreviationInvariantCaseEquivalent.UpperInvariant)
        {
            abbreviation = string.Empty;
            foreach (var x in s_dictionary)
            {
                if (Regex.IsMatch(displayString, x.Key, RegexOptions.IgnoreCase))
                {
                    string val = string.Empty;
                    switch (invariantCaseEquivalent)
                    {
                        case AbbreviationInvariantCaseEquivalent.UpperInvariant:
                            val = x.Value.ToUpperInvariant();
                            break;
                        case AbbreviationInvariantCaseEquivalent.LowerInvariant:
                            val = x.Value.ToLowerInvariant();
                            break;
                        case AbbreviationInvariantCaseEquivalent.PascalInvariant:
                            val = StringHelperFunctions.FirstToUpper(x.Value);
                            break;
                        case AbbreviationInvariantCaseEquivalent.None:
                            val = x.Value;
                            break;
                        // An unknown enum value ends the search with false even though a key
                        // matched.
                        default:
                            return false;
                    }

                    abbreviation = Regex.Replace(displayString, x.Key, val, RegexOptions.IgnoreCase);
                    return true;
                }
            }

            return false;
        }

        public static string RemoveVowels(string displayString, bool useTrimming = true)
        {
            string resultStr;

            if (Regex.IsMatch(displayString, VowelsAfterAnotherLetter))
            {
                resultStr = Regex.Replace(displayString, VowelsAfterAnotherLetter, "");
            }
            else if (useTrimming)
            {
                // With no removable vowel, as in "BPM", Truncate gets the length minus one, or
                // minus two when the string already ends in the ellipsis, and one ellipsis is
                // appended, so repeated calls keep a single trailing ellipsis. An empty string
                // makes Last() throw InvalidOperationException.
                resultStr = StringHelperFunctions.Truncate(displayString, displayString.Length - (displayString.Last() != TerminatingChar ? 1 : 2)) + TerminatingChar;
            }
            else
            {
                resultStr = StringHelperFunctions.Truncate(displayString, displayString.Length - 1);
            }

            return resultStr;
        }
    }
}
