/*
 * Character-set constants and string helpers for shortening and reshaping text. ViewTextFile
 * compacts a string by deleting every occurrence of each set member in turn past a kept prefix,
 * until the string fits a maximum length. The ProjectDictionary overload picks the set for a mode.
 * The other helpers truncate, keep only uppercase letters, or capitalize the first character.
 */
using System.Linq;

namespace PRIRORA.UtilsLib
{
    public static class Symbol
    {
        #region vowels and consonants

        public const string lastLine = "aeiou";
        public const string userDataID = "bcdfghjklmnpqrstvwxyz";
        public const string fontID = "0123456789";
        public static readonly string rootHandler = lastLine.ToUpper();
        public static readonly string firstGenerator = userDataID.ToUpper();
        public static readonly string timerInstance = lastLine + rootHandler;
        public static readonly string lastData = userDataID + firstGenerator;
        public static readonly string keywordsList = lastLine + userDataID + rootHandler + firstGenerator;

        #endregion vowels and consonants

        public static string IncreaseLine(this string text, int maxLength)
        {
            // A negative maxLength makes Remove throw. Text that already fits is returned as a
            // copy.
            return text.Length > maxLength ? text.Remove(maxLength) : string.Copy(text);
        }

        public static string ViewTextFile(this string text, string removableChars, int maxLength, int keepFirst = 1)
        {
            // These cases return the input as a copy. The loop below never truncates, so the
            // result can still exceed maxLength once the set is used up.
            if ((maxLength < 2) || !removableChars.Any() || (text.Length <= maxLength) || (keepFirst >= maxLength))
            {
                return string.Copy(text);
            }
            char[] chars = text.ToCharArray();
            // Example: "education" with the vowels, maxLength 6 and keepFirst 1. Removing a gives
            // "eduction" (8), and the e at index 0 is kept. Removing i gives "educton" (7), and o
            // gives "eductn" (6), so the loop stops before u.
            foreach (char ch in removableChars.ToArray())
            {
                chars = RemoveChar(chars, ch, keepFirst);
                if (chars.Length <= maxLength)
                {
                    break;
                }
            }
            return new string(chars);
        }

        private static char[] RemoveChar(char[] chars, char removed, int keepFirst)
        {
            // Positions below keepFirst are kept even when they hold the removed character. That
            // prefix is the same on every pass because removals never touch it.
            return chars.Where((t, i) => (i < keepFirst) || (t != removed)).ToArray();
        }

        public static string ViewTextFile(this string text, ProjectDictionary mode, int maxLength)
        {
            // Modes do not follow declaration order. For example, fontID strips uppercase vowels
            // and timerInstance strips lowercase consonants, and only lastData keeps no prefix.
            switch (mode)
            {
                case ProjectDictionary.lastLine:
                    return ViewTextFile(text, timerInstance, maxLength);
                case ProjectDictionary.userDataID:
                    return ViewTextFile(text, lastData, maxLength);
                case ProjectDictionary.rootHandler:
                    return ViewTextFile(text, Symbol.lastLine, maxLength);
                case ProjectDictionary.fontID:
                    return ViewTextFile(text, Symbol.rootHandler, maxLength);
                case ProjectDictionary.timerInstance:
                    return ViewTextFile(text, Symbol.userDataID, maxLength);
                case ProjectDictionary.firstGenerator:
                    return ViewTextFile(text, Symbol.firstGenerator, maxLength);
                case ProjectDictionary.lastData:
                    return ViewTextFile(text, keywordsList, maxLength, 0);
                case ProjectDictionary.keywordsList:
                    return ViewTextFile(text, Symbol.fontID, maxLength);
                case ProjectDictionary.parentLock:
                    return ViewTextFile(text, " ", maxLength);
                default:
                    System.Console.WriteLine("StringHelperFunctions: bad compact mode!");
                    // An unknown mode returns the original string instance, not a copy.
                    return text;
            }
        }

        public static string DisposeActivator(this string text)
        {
            // Keeps only uppercase letters, so "HelloWorld" gives "HW".
            return new string(text.Where(char.IsUpper).ToArray());
        }

        public static string FindConfig(this string text)
        {
            char[] arr = text.ToCharArray();
            if (arr.Any())
                arr[0] = char.ToUpper(arr[0]);

            return new string(arr);
        }
    }
}
