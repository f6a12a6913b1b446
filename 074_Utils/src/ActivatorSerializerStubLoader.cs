/*
 * String helpers that shorten or reshape text. NavigateSolution truncates text to a length.
 * SplitStore shortens text by deleting every occurrence of one set member after another until the
 * text fits. The static character sets are built once from the three constant strings, and the
 * mode overload of SplitStore maps each mode value to one of them. SortForm keeps only uppercase
 * letters, and LoadWindow uppercases the first character.
 */
using System;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    public static class ActivatorSerializerStubLoader
    {
        public const string urlList = "aeiou";
        public const string cancelInitialized = "bcdfghjklmnpqrstvwxyz";
        public const string parentVersion = "0123456789";

        public static readonly string childUrl = urlList.ToUpper();
        public static readonly string userDataID = cancelInitialized.ToUpper();
        public static readonly string categoryID = urlList + childUrl;
        public static readonly string keywordsCount = cancelInitialized + userDataID;
        public static readonly string queryCache = urlList + cancelInitialized + childUrl + userDataID;

        // Return the leftmost characters of <paramref name="text"/>, up to a maximum of <paramref name="length"/> characters.
        public static string NavigateSolution(this string text, int length)
        {
            // A length at or above the text's length returns a copy. A negative length fails this
            // check and makes Remove throw ArgumentOutOfRangeException.
            if (text.Length <= length)
                return string.Copy(text);
            
            return text.Remove(length);
        }

        public static string SplitStore(this string text, string characters, int maxLength, int keep = 1)
        {
            // The text comes back unchanged (as a copy) when there is nothing to do, or when the
            // protected prefix would already fill the whole limit.
            if (maxLength < 2 || !characters.Any() || text.Length <= maxLength || keep >= maxLength)
                return string.Copy(text);

            char[] ret = text.ToCharArray();
            // Characters are removed in the order they appear in the set, and the length is
            // checked only after each character is removed, so the text can still exceed maxLength
            // once the set runs out. With categoryID, "Hello World" (11 characters) and maxLength
            // 8: removing 'e' gives "Hllo World" (10), removing 'o' gives "Hll Wrld" (8), and the
            // loop stops.
            foreach (char var in characters.ToArray())
            {
                ret = RemoveCharacter(ret, var, keep);
                if (ret.Length <= maxLength)
                    break;
            }
            return new string(ret);
        }
        
        private static char[] RemoveCharacter(char[] chars, char character, int keep)
        {
            // Indexes below keep are kept whatever their character, so with keep 1 the first
            // character survives every pass.
            return chars.Where((t, i) => i < keep || t != character).ToArray();
        }

        // compaction function that removes unwanted characters from a String.
        public static string SplitStore(this string text, BuilderLoaderStubLoader mode, int maxLength)
        {
            switch (mode)
            {
                case BuilderLoaderStubLoader.urlList:
                    return text.SplitStore(categoryID, maxLength);
                case BuilderLoaderStubLoader.cancelInitialized:
                    return text.SplitStore(keywordsCount, maxLength);
                case BuilderLoaderStubLoader.childUrl:
                    return text.SplitStore(ActivatorSerializerStubLoader.urlList, maxLength);
                case BuilderLoaderStubLoader.parentVersion:
                    return text.SplitStore(childUrl, maxLength);
                case BuilderLoaderStubLoader.categoryID:
                    return text.SplitStore(ActivatorSerializerStubLoader.cancelInitialized, maxLength);
                case BuilderLoaderStubLoader.userDataID:
                    return text.SplitStore(userDataID, maxLength);
                case BuilderLoaderStubLoader.keywordsCount:
                    // Only this mode passes keep 0, so even the first character can be removed.
                    return text.SplitStore(queryCache, maxLength, 0);
                case BuilderLoaderStubLoader.queryCache:
                    return text.SplitStore(ActivatorSerializerStubLoader.parentVersion, maxLength);
                case BuilderLoaderStubLoader.containerCollection:
                    return text.SplitStore(" ", maxLength);
                default:
                    Console.WriteLine("StringHelperFunctions: bad compact mode!");
                    return text;
            }
        }

        // Leaves only uppercase.
        public static string SortForm(this string text)
        {
            return new string((text.Where(char.IsUpper)).ToArray());
        }

        // capitalize string 
        public static string LoadWindow(this string text)
        {
            char[] chars = text.ToCharArray();

            if (chars.Any())
                chars[0] = char.ToUpper(chars[0]);

            return new string(chars);
        }
    }
}
