/*
 * Shortens and reshapes strings. ProcessTeltanex drops chosen characters one kind at a time, in
 * the order given, until the text fits a target length. Its mode overload maps each SymbolLayout
 * value to one of the character sets built below from vowel, consonant and digit strings and their
 * upper-case forms. The other helpers truncate, keep only capitals, or capitalize the first
 * character.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    public static class ControlContext
    {
        public const string sessionPosition = "aeiou";
        public const string rootUri = "bcdfghjklmnpqrstvwxyz";
        public const string syncObjectCache = "0123456789";
        public static readonly string optionsInitialized = sessionPosition.ToUpper();
        public static readonly string sessionCount = rootUri.ToUpper();
        public static readonly string filterCache = sessionPosition + optionsInitialized;
        public static readonly string childFilter = rootUri + sessionCount;
        /// <summary>
        /// Holds both cases of every letter; only the AllLetters mode uses it.
        /// </summary>
        public static readonly string nextCategory = sessionPosition + rootUri + optionsInitialized + sessionCount;

        public static string ShowXmlFile(this string text, int maxLength)
        {
            // Remove cuts everything from index maxLength on, so "abcdef" with 4 gives "abcd"; a
            // negative maxLength makes Remove throw.
            return text.Length > maxLength ? text.Remove(maxLength) : string.Copy(text);
        }

        public static string ProcessTeltanex(this string text, string charsToRemove, int targetLength, int keepCount = 1)
        {
            // These guards return the text unchanged: a target below 2, an empty set, text already
            // short enough, or a keepCount that would protect the whole target.
            if (targetLength < 2 || !charsToRemove.Any() || text.Length <= targetLength || keepCount >= targetLength)
            {
                return string.Copy(text);
            }

            var reducedChars = text.ToCharArray();
            var toRemove = charsToRemove.ToArray();
            // Each character kind is removed completely before the length is checked, so the
            // result can end below targetLength, and it stays above it when the set runs out;
            // nothing truncates. Example: "education", vowels, target 6, keepCount 1: removing a,
            // e, i, o leaves 8, 8, 7, 6 characters (the leading e survives), and the loop stops at
            // "eductn".
            foreach (var charToRemove in toRemove)
            {
                reducedChars = RemoveChar(reducedChars, charToRemove, keepCount);
                if (reducedChars.Length <= targetLength)
                {
                    break;
                }
            }

            return new string(reducedChars);
        }

        static char[] RemoveChar(char[] chars, char charToRemove, int keepCount)
        {
            var charFilter = new CharFilter {charToRemove = charToRemove, keepCount = keepCount};
            return chars.Where(charFilter.Keep).ToArray();
        }

        sealed class CharFilter
        {
            public char charToRemove;
            public int keepCount;

            public bool Keep(char c, int index)
            {
                // The index is the position in the already reduced array, so the first keepCount
                // characters of the current text are always kept, whatever they are.
                return index < this.keepCount || c != this.charToRemove;
            }
        }

        public static string ProcessTeltanex
        (
            this string text,
            SymbolLayout mode,
            int targetLength
        )
        {
            switch (mode)
            {
                case SymbolLayout.AllVowels:
                    return text.ProcessTeltanex(filterCache, targetLength);

                case SymbolLayout.AllConsonents:
                    return text.ProcessTeltanex(childFilter, targetLength);

                case SymbolLayout.Vowels:
                    return text.ProcessTeltanex(ControlContext.sessionPosition, targetLength);

                case SymbolLayout.UpperVowels:
                    return text.ProcessTeltanex(optionsInitialized, targetLength);

                case SymbolLayout.Consonents:
                    return text.ProcessTeltanex(ControlContext.rootUri, targetLength);

                case SymbolLayout.UpperConsonents:
                    return text.ProcessTeltanex(sessionCount, targetLength);

                case SymbolLayout.AllLetters:
                    // keepCount 0 lets even the first character go; every other mode keeps it.
                    return text.ProcessTeltanex(nextCategory, targetLength, 0);

                case SymbolLayout.Digits:
                    return text.ProcessTeltanex(ControlContext.syncObjectCache, targetLength);

                case SymbolLayout.Spaces:
                    return text.ProcessTeltanex(" ", targetLength);

                default:
                    // An unmatched mode logs and returns the same string instance, not a copy.
                    Console.WriteLine("StringHelperFunctions: bad compact mode!");
                    return text;
            }
        }

        public static string ToggleDevice
        (
            this string text
        )
        {
            // Keeps only upper-case characters, so "NetworkIoController" gives "NIC".
            return new string(text.Where(char.IsUpper).ToArray());
        }

        public static string AllocateCommand(
            this string text
        )
        {
            var chars = text.ToCharArray();
            // Empty text skips the change and comes back empty.
            if (chars.Any())
            {
                chars[0] = char.ToUpper(chars[0]);
            }
            return new string(chars);
        }
    }
}
