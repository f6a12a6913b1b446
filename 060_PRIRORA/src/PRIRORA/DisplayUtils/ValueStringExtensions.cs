/*
 * Shortens a string to at most maxLength characters. It tries harsher steps one after another and
 * stops at the first that fits. Compact first removes vowels and spaces, then only letters and
 * digits are kept, then Compact removes vowels, then punctuation, then applies replaceToSingle,
 * and finally the string is cut off. A string already within the limit is returned unchanged.
 */
using System;
using PRIRORA.UtilsLib;

namespace PRIRORA.DisplayUtils
{
    public static class ValueStringExtensions
    {
        /// <summary>
        /// Abbreviates a string to a certain maximum length.
        /// </summary>
        /// <param name="input">The input string.</param>
        /// <param name="maxLength">The length this string should be reduced to.</param>
        /// <returns>The abbreviated string with length smaller than or equal to maxLength.</returns>
        public static String Abbreviate(this String input, int maxLength)
        {
            String resultString = input;

            // A null input throws here, because Length is read from the receiver.
            if (resultString.Length > maxLength)
            {
                resultString = resultString.Compact(CompactMode.removeVowelsAndSpaces, maxLength);
                if (resultString.Length > maxLength)
                {
                    // Drops every character that is not a letter or digit, including spaces and
                    // punctuation.
                    resultString = new String(Array.FindAll(resultString.ToCharArray(), Char.IsLetterOrDigit));
                    if (resultString.Length > maxLength)
                    {
                        resultString = resultString.Compact(CompactMode.removeVowels, maxLength);
                        if (resultString.Length > maxLength)
                        {
                            resultString = resultString.Compact(CompactMode.removePunctuation, maxLength);
                            if (resultString.Length > maxLength)
                            {
                                resultString = resultString.Compact(CompactMode.replaceToSingle, maxLength);
                                if (resultString.Length > maxLength)
                                {
                                    // The last resort keeps the first maxLength characters,
                                    // whatever they are.
                                    resultString = resultString.Substring(0, maxLength);
                                }
                            }                            
                        }
                    }
                }
            }

            return resultString;
        }
    }
}
