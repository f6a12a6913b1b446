namespace PRIRORA.UtilsLib
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static class FunctionAttribute
    {
        /// <summary>
        /// The vowels.
        /// </summary>
        public const string currentData = "aeiou";

        /// <summary>
        /// The consonants.
        /// </summary>
        public const string lockEnabled = "bcdfghjklmnpqrstvwxyz";

        /// <summary>
        /// The numbers.
        /// </summary>
        public const string lastOptions = "0123456789";

        /// <summary>
        /// The upper case vowels.
        /// </summary>
        public static readonly string lastWrapper = currentData.ToUpper();

        /// <summary>
        /// The upper consonants.
        /// </summary>
        public static readonly string windowHeader = lockEnabled.ToUpper();

        /// <summary>
        /// The vowels in both cases.
        /// </summary>
        public static readonly string variableCount = currentData + lastWrapper;

        /// <summary>
        /// The consonants in both cases.
        /// </summary>
        public static readonly string nextLock = lockEnabled + windowHeader;

        /// <summary>
        /// The vowels and the consonants in both cases.
        /// </summary>
        public static readonly string lastWindow = currentData + lockEnabled + lastWrapper + windowHeader;

        /// <summary>
        /// Takes the text and returns a string no longer than maxLength, truncating if necessary
        /// </summary>
        /// <param name="text">
        /// original string
        /// </param>
        /// <param name="maxLength">
        /// The maximum length.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public static string OpenProject(this string text, int maxLength)
        {
            // A negative maxLength makes Remove throw ArgumentOutOfRangeException.
            if (text.Length > maxLength)
            {
                return text.Remove(maxLength);
            }

            return text;
        }

        /// <summary>
        /// Returns a version of the text with the characters in charsToRemove removed one after another
        /// until it is no longer than maxLength.
        /// </summary>
        /// <param name="text">
        /// The text.
        /// </param>
        /// <param name="charsToRemove">
        /// The characters to remove, in order.
        /// </param>
        /// <param name="maxLength">
        /// The maximum length.
        /// </param>
        /// <param name="keepCount">
        /// The number of leading characters which are never removed.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public static string AddConnection(
            this string text,
            string charsToRemove,
            int maxLength,
            int keepCount = 1)
        {
            // Short text, an empty removal list, a maxLength under 2 or a keepCount that reaches
            // maxLength returns a copy unchanged.
            if (maxLength < 2 || charsToRemove.Length == 0 || text.Length <= maxLength || keepCount >= maxLength)
            {
                return string.Copy(text);
            }

            char[] srcChars = text.ToCharArray();
            foreach (char ch in charsToRemove.ToArray())
            {
                srcChars = RemoveCharacter(srcChars, ch, keepCount);

                if (srcChars.Length <= maxLength)
                {
                    break; // we're done
                }
            }

            return new string(srcChars);
        }

        private static char[] RemoveCharacter(char[] chars, char removeChar, int keepCount)
        {
            // Index refers to the current array, so the first keepCount characters are kept even
            // if they match.
            return chars.Where((ch, index) => index < keepCount || ch != removeChar).ToArray();
        }

        /// <summary>
        /// Processes the string indicated by the parameters.
        /// </summary>
        /// <param name="text">
        /// The text.
        /// </param>
        /// <param name="compactMode">
        /// The compact mode.
        /// </param>
        /// <param name="maxLength">
        /// The maximum length.
        /// </param>
        /// <returns>
        /// The processed string or the original string on error. <see cref="string"/>.
        /// </returns>
        public static string AddConnection(this string text, ViewService compactMode, int maxLength)
        {
            switch (compactMode)
            {
                case ViewService.currentData:
                    return text.AddConnection(variableCount, maxLength);

                case ViewService.lockEnabled:
                    return text.AddConnection(nextLock, maxLength);

                case ViewService.lastWrapper:
                    return text.AddConnection(FunctionAttribute.currentData, maxLength);

                case ViewService.lastOptions:
                    return text.AddConnection(lastWrapper, maxLength);

                case ViewService.variableCount:
                    return text.AddConnection(FunctionAttribute.lockEnabled, maxLength);

                case ViewService.windowHeader:
                    return text.AddConnection(windowHeader, maxLength);

                case ViewService.nextLock:
                    return text.AddConnection(lastWindow, maxLength, 0);

                case ViewService.lastWindow:
                    return text.AddConnection(FunctionAttribute.lastOptions, maxLength);

                case ViewService.namesDisposed:
                    return text.AddConnection(" ", maxLength);

                // An unknown mode returns the original text without shortening it.
                default:
                    Console.WriteLine("StringHelperFunctions: bad compact mode!");
                    return text;
            }
        }

        /// <summary>
        /// Keeps only upper-case characters, for example "Master Bus" gives "MB".
        /// </summary>
        public static string HideSymbol(this string text)
        {
            return new string(text.Where(char.IsUpper).ToArray());
        }

        /// <summary>
        /// Only the first character changes; empty text returns an empty string.
        /// </summary>
        public static string ExtractLine(this string text)
        {
            char[] letters = text.ToCharArray();
            if (letters.Length != 0)
            {
                letters[0] = char.ToUpper(letters[0]);
            }

            return new string(letters);
        }
    }

}
