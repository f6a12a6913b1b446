using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

namespace PRIRORA.UtilsLib
{

    /// <summary>
    /// String extension methods.
    /// </summary>
    // ReSharper disable once InconsistentNaming
    public static class EditorProvider
    {
        public const string Vowels = "aeiou";
        public const string Consonants = "bcdfghjklmnpqrstvwxyz";
        public const string Digits = "0123456789";

        // ReSharper disable once InconsistentNaming
        public static readonly string UpperVowels = Vowels.ToUpper();
        // ReSharper disable once InconsistentNaming
        public static readonly string UpperConsonants = Consonants.ToUpper();
        // ReSharper disable once InconsistentNaming
        public static readonly string AllVowels = Vowels + UpperVowels;
        // ReSharper disable once InconsistentNaming
        public static readonly string AllConsonants = Consonants + UpperConsonants;
        // ReSharper disable once InconsistentNaming
        public static readonly string AllLetters = Vowels + Consonants + UpperVowels + UpperConsonants;

        /// <summary>
        /// Reduces (truncates) a string to the specified length.
        /// If the parameter length > string length, the duplicated string is returned.
        /// </summary>
        [NotNull]
        public static string ReducePane([NotNull] this string value, int length)
        {
            // A negative length makes Remove throw ArgumentOutOfRangeException.
            if(value.Length> length)
                return value.Remove(length);
            else
                return string.Copy(value);
        }

        /// <summary>
        /// Shortens the string by removing, one filter character after another,
        /// every occurrence of that character, until the string fits into maxLength.
        /// The first maxVowelCount characters of the string are never removed.
        /// </summary>
        [NotNull]
        public static string ViewEmulator([NotNull] this string value, [NotNull] string filterMask, int maxLength, int maxVowelCount = 1)
        {
            // Returns a copy unchanged when no shortening is possible. The result can still be
            // longer than maxLength if every filter character has been removed without reaching
            // it.
            if (maxLength < 2 || !filterMask.Any() || value.Length <= maxLength || maxVowelCount >= maxLength)
                return string.Copy(value);
            var strOut = value.ToCharArray();

            // Filter characters are tried in mask order, so characters earlier in the mask are
            // removed first.
            foreach (var c in filterMask.ToArray())
            {
                strOut = FreeSelection(strOut, c, maxVowelCount);
                if (strOut.Length <= maxLength)
                    break;
            }
            return new string(strOut);
        }
        [NotNull]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "PossiblyMistakenUseOfParamsMethod")]
        private static char[] FreeSelection([NotNull] char[] value, char c, int maxVowelCount)
        {
            // Positions below maxVowelCount are kept whatever the character is, so a leading
            // capital letter survives.
            return value.Where((t, i) => i < maxVowelCount || t != c).ToArray();
        }

        [NotNull]
        public static string ViewEmulator([NotNull] this string value, MenuItemStream s, int maxLength)
        {
            switch (s)
            {
                case MenuItemStream.vowel:
                    return ViewEmulator(value, AllVowels, maxLength);

                case MenuItemStream.consonant:
                    return ViewEmulator(value, AllConsonants, maxLength);

                case MenuItemStream.lowerVowel:
                    return ViewEmulator(value, Vowels, maxLength);


                case MenuItemStream.upperVowel:
                    return ViewEmulator(value, UpperVowels, maxLength);

                case MenuItemStream.lowerConsonant:
                    return ViewEmulator(value, Consonants, maxLength);

                case MenuItemStream.upperConsonant:
                    return ViewEmulator(value, UpperConsonants, maxLength);

                case MenuItemStream.letter:
                    // Passes 0 so that even the first character may be removed when letters are
                    // filtered.
                    return ViewEmulator(value, AllLetters, maxLength, 0);

                case MenuItemStream.number:
                    return ViewEmulator(value, Digits, maxLength);


                case MenuItemStream.space:
                    return ViewEmulator(value, @" ", maxLength);
                // An unknown mode returns the original instance itself, not a copy.
                default:
                    Console.WriteLine(@"StringHelperFunctions: bad compact mode!");
                    return value;
            }
        }

        /// <summary>
        /// return a string consisting of only upper case letters from the targeting string.
        /// </summary>
        [NotNull]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "PossiblyMistakenUseOfParamsMethod")]
        public static string RebuildForm([NotNull] this string value)
        {
            return new string(value.Where(char.IsUpper).ToArray());
        }

        /// <summary>
        /// Converts the first character of the given string to upper case.
        /// String  wordIn
        /// return <code>Word</code> with Upper-case first character.
        /// </summary>
        [NotNull]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "PossiblyMistakenUseOfParamsMethod")]
        public static string OrderSymbol([NotNull] this string value)
        {
            var sChars = value.ToCharArray();
            // An empty string returns an empty string.
            if(sChars.Any())
                sChars[0] = char.ToUpper(sChars[0]);
            return new string(sChars);
        }
    }
}
