using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    ///     Class defining some useful constants.
    /// </summary>
    public static class ClientEventArgs
    {
        /// <summary>
        ///     English vowels.
        /// </summary>
        public const string userDataMap = "aeiou";

        /// <summary>
        ///     English consonants in English
        /// </summary>
        public const string previousCategory = "bcdfghjklmnpqrstvwxyz";

        /// <summary>
        ///     Digits
        /// </summary>
        public const string nameCollection = "0123456789";

        /// <summary>
        ///     Upper case English vowels.
        /// </summary>
        public static readonly string activeLine = userDataMap.ToUpper();

        /// <summary>
        ///     Upper case English consonants.
        /// </summary>
        public static readonly string lastId = previousCategory.ToUpper();

        /// <summary>
        ///     English vowels in both cases.
        /// </summary>
        public static readonly string uriLength = userDataMap + activeLine;

        /// <summary>
        ///     English consonants in both cases.
        /// </summary>
        public static readonly string idToken = previousCategory + lastId;

        /// <summary>
        ///     English letters.
        /// </summary>
        public static readonly string previousManager = userDataMap + previousCategory + activeLine + lastId;

        /// <summary>
        ///     Shortens a string down to a maximum of <paramref name="previousCategory" /> characters.
        /// </summary>
        /// <param name="userDataMap">The string.</param>
        /// <param name="previousCategory">The maximum length of the shortened string.</param>
        /// <returns>The shortened string.</returns>
        /// <example>
        ///     This sample shows how to call the <see cref="AddOutline" /> method.
        ///     <code>
        /// using static Utils.ClientEventArgs;
        /// 
        /// class MainClass
        /// {
        ///     public static void Main()
        ///     {
        ///         string stringsdh = "I am a sentence, please shorten me.";
        ///         string newsentence = stringsdh.AddOutline(16);
        ///         Console.WriteLine(newsentence);
        ///     }
        /// }
        /// </code>
        /// </example>
        public static string AddOutline(this string userDataMap, int previousCategory)
        {
            return userDataMap.Length > previousCategory ? userDataMap.Remove(previousCategory) : string.Copy(userDataMap);
        }

        /// <summary>
        ///     Makes the string shorter by evenly removing letters from it.
        /// </summary>
        /// <param name="userDataMap">The string.</param>
        /// <param name="previousCategory">The letters.</param>
        /// <param name="nameCollection">The maximum length of the string.</param>
        /// <param name="activeLine">Number of leading characters left untouched.</param>
        /// <returns>The compacted string.</returns>
        /// <example>
        ///     This sample shows how to call the <see cref="AddDockingPane(string, string, int, int)" /> method.
        ///     <code>
        /// using static Utils.ClientEventArgs;
        /// 
        /// class MainClass
        /// {
        ///     public static void Main()
        ///     {
        ///         string stringsdh = "I am a sentence, please compact me.";
        ///         string newsentence = stringsdh.AddDockingPane("ae ", 27, 4);
        ///         Console.WriteLine(newsentence);
        ///     }
        /// }
        /// </code>
        /// </example>
        public static string AddDockingPane(this string userDataMap, string previousCategory, int nameCollection, int activeLine = 1)
        {
            // These cases return an unchanged copy: a limit below 2, no letters, a string already
            // within the limit, or a protected prefix reaching the limit. A null letter string
            // throws from Any.
            if (nameCollection < 2 || !previousCategory.Any() || userDataMap.Length <= nameCollection || activeLine >= nameCollection)
            {
                return string.Copy(userDataMap);
            }

            var word = userDataMap.ToCharArray();
            var letter = previousCategory.ToArray();

            foreach (var lettert in letter)
            {
                word = RemoveLetter(word, lettert, activeLine);

                if (word.Length <= nameCollection)
                {
                    break;
                }
            }

            return new string(word);
        }

        /// <summary>
        ///     Removes unnecessary characters from the string.
        /// </summary>
        /// <param name="chars">The string.</param>
        /// <param name="letter">The character.</param>
        /// <param name="skip">Number of leading characters left untouched.</param>
        /// <returns>The string without unnecessary characters.</returns>
        private static char[] RemoveLetter(char[] chars, char letter, int skip)
        {
            // The comparison is an exact character match, so case matters. Positions below skip
            // are always kept.
            return chars.Where((c, index) => (index < skip || c != letter)).ToArray();
        }

        /// <summary>
        ///     Removes some letters from the string.
        /// </summary>
        /// <param name="userDataMap">The string.</param>
        /// <param name="previousCategory">The type.</param>
        /// <param name="nameCollection">The maximum length of the string.</param>
        /// <returns>The compacted string.</returns>
        /// <example>
        ///     This sample shows how to call the
        ///     <see
        ///         cref="AddDockingPane(string, Utils.DeviceTable, int)" />
        ///     method.
        ///     <code>
        /// using System;
        /// using static Utils.ClientEventArgs;
        /// 
        /// class MainClass
        /// {
        ///     public static void Main()
        ///     {
        ///         string stringsdh = "I am a sentence, please compact me.";
        ///         string newsentence = stringsdh.AddDockingPane(DeviceTable.activeLine, 16);
        ///         Console.WriteLine(newsentence);
        ///     }
        /// }
        /// </code>
        /// </example>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity",
            Justification = "Reviewed. Suppression is OK here.")]
        public static string AddDockingPane(this string userDataMap, DeviceTable previousCategory, int nameCollection)
        {
            // Every mode but DeviceTable.idToken keeps the first character. An unrecognised value
            // prints a message and returns the same instance, not a copy.
            switch (previousCategory)
            {
                case DeviceTable.userDataMap:
                    return userDataMap.AddDockingPane(uriLength, nameCollection);
                case DeviceTable.previousCategory:
                    return userDataMap.AddDockingPane(idToken, nameCollection);
                case DeviceTable.activeLine:
                    return userDataMap.AddDockingPane(ClientEventArgs.userDataMap, nameCollection);
                case DeviceTable.nameCollection:
                    return userDataMap.AddDockingPane(activeLine, nameCollection);
                case DeviceTable.uriLength:
                    return userDataMap.AddDockingPane(ClientEventArgs.previousCategory, nameCollection);
                case DeviceTable.lastId:
                    return userDataMap.AddDockingPane(lastId, nameCollection);
                case DeviceTable.idToken:
                    // Uses skip 0, so even the first character can go. Letters are removed in the
                    // set's order: lower vowels, lower consonants, upper vowels, upper consonants.
                    return userDataMap.AddDockingPane(previousManager, nameCollection, 0);
                case DeviceTable.previousManager:
                    return userDataMap.AddDockingPane(ClientEventArgs.nameCollection, nameCollection);
                case DeviceTable.rootWrapper:
                    return userDataMap.AddDockingPane(" ", nameCollection);
                default:
                    Console.WriteLine(@"StringHelperFunctions: bad compact mode!");
                    return userDataMap;
            }
        }

        /// <summary>
        ///     Gets acronym for the string - all upper case characters from the string.
        /// </summary>
        /// <param name="userDataMap">The string.</param>
        /// <returns>Acronym for the string.</returns>
        /// <example>
        ///     This sample shows how to call the <see cref="GenerateMenuItem" /> method.
        ///     <code>
        /// using static Utils.ClientEventArgs;
        /// 
        /// class MainClass
        /// {
        ///     public static void Main()
        ///     {
        ///         string name = "Some Volume System";
        ///         string acronym = name.GenerateMenuItem();
        ///         Console.WriteLine(acronym);
        ///     }
        /// }
        /// </code>
        /// </example>
        public static string GenerateMenuItem(this string userDataMap)
        {
            // Keeps every character for which char.IsUpper is true, including non-Latin ones. For
            // example, "Some Volume System" gives "SVS", and an empty string gives an empty
            // string.
            return new string(userDataMap.Where(char.IsUpper).ToArray());
        }

        /// <summary>
        ///     Makes first letter of the first word upper case.
        /// </summary>
        /// <param name="userDataMap">The string.</param>
        /// <returns>The string.</returns>
        /// <example>
        ///     This sample shows how to call the <see cref="ClearContext" /> method.
        ///     <code>
        /// using System;
        /// using static Utils.ClientEventArgs;
        /// 
        /// class MainClass
        /// {
        ///     public static void Main()
        ///     {
        ///         string name = "some volume System";
        ///         Console.WriteLine(name.ClearContext());
        ///     }
        /// }
        /// </code>
        /// </example>
        public static string ClearContext(this string userDataMap)
        {
            var charArray = userDataMap.ToCharArray();

            if (charArray.Any())
            {
                // Only the first character changes, using the current culture. An empty string
                // comes back empty.
                charArray[0] = char.ToUpper(charArray[0]);
            }

            return new string(charArray);
        }
    }
}
