/*
 * Shortens text to at most maxLength characters in escalating steps and stops as soon as the
 * result fits. The steps are: Compact without vowels, keep only letters and digits, Compact
 * without lowercase vowels, then without lowercase consonants, then without letters, and finally a
 * plain cut to the first maxLength characters. Text that is already short enough comes back
 * unchanged. Each step works on the output of the one before, and the final cut guarantees the
 * length limit.
 */
using PRIRORA.UtilsLib;

namespace PRIRORA.DisplayUtils.DisplayStrings
{
    public static class ValueStringExtensions
    {
        public static string Abbreviate(this string input, int maxLength)
        {
            var retString = input;

            if (retString.Length > maxLength)
            {
	            retString = StringHelperFunctions.Compact(retString, CompactMode.RemoveVowels, maxLength);
                if (retString.Length > maxLength)
                {
                    // For example, "Lo-Cut 2" becomes "LoCut2".
                    retString = new string(
                        System.Array.FindAll(retString.ToCharArray(), char.IsLetterOrDigit));
                    if (retString.Length > maxLength)
                    {
	                    retString = StringHelperFunctions.Compact(retString, CompactMode.RemoveLowercaseVowels, maxLength);
                        if (retString.Length > maxLength)
                        {
	                        retString = StringHelperFunctions.Compact(retString, CompactMode.RemoveLowercaseConsonants, maxLength);
                            if (retString.Length > maxLength)
                            {
	                            retString = StringHelperFunctions.Compact(retString, CompactMode.RemoveLetters, maxLength);
                                if (retString.Length > maxLength)
                                {
                                    retString = retString.Substring(0, maxLength);
                                }
                            }
                        }
                    }
                }
            }
            return retString;
        }
	}
}
