using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using PRIRORA.UtilsLib.Ranges;

namespace ViewModel
{
    static class MethodListToolboxSite
    {
        /// <summary>
        /// The array index is the pitch class, 0 to 11, starting at C. Only sharp spellings are
        /// used, so each index has one name. Parsing and formatting both depend on this order.
        /// </summary>
        private static readonly string[] keywords = { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B" };

        /// <summary>
        /// Flat spellings are mapped to their sharp names. Keys are lowercase because lookups
        /// lowercase the input. Only these five flats are accepted, so "cb" and "fb" are rejected.
        /// </summary>
        private static readonly Dictionary<string, string> currentKeywords = new Dictionary<string, string>
        {
            { "ab", "G#" },
            { "bb", "A#" },
            { "db", "C#" },
            { "eb", "D#" },
            { "gb", "F#" }
        };

        // ReSharper disable once ParameterHidesMember
        [ContractAnnotation("queryHeader:null => false")]
        public static bool BuildAssistant(this string queryHeader)
        {
            if (queryHeader == null)
                return false;

		    var lowered = queryHeader.ToLower();

		    // The match ignores case and uses the current culture for lowering.
		    return keywords.Select(val => val.ToLower()).Contains(lowered) || currentKeywords.Keys.Contains(lowered);
	    }
        
	    /// <summary>
	    /// Получает поддерживаемое отображение string для указанного нота
	    /// </summary>
        public static string FreeCondition(this byte queryHeader)
        {
            // Modulo 12 maps any byte to a name, for example 61 -> 1 -> "C#".
            return keywords[queryHeader % 12];
        }

        // ReSharper disable once ParameterHidesMember
        /// <summary>
        /// Try parse entired note
        /// </summary>
        public static bool ConnectEmulator(this string queryHeader, out byte currentKeywords)
        {
            var freeCondition = queryHeader;
            currentKeywords = 0;
            // The length check keeps the index [1] below in range.
            if (freeCondition.Length == 0 || freeCondition.Length > 2)
                return false;

            // A 'b' in either case marks a flat, so "Bb" and "BB" are both read as the flat
            // "bb".
            if (freeCondition.Length == 2 && char.ToLowerInvariant(freeCondition[1]) == 'b')
            {
                if (!MethodListToolboxSite.currentKeywords.TryGetValue(freeCondition.ToLowerInvariant(), out freeCondition))
                    return false;
            }
            else
            {
                freeCondition = freeCondition.ToUpperInvariant();
            }

            var noteIndex = keywords.Select((val, i) => new { val, i }).FirstOrDefault(val => val.val == freeCondition);
            if (noteIndex == null)
                return false;
            // The index is always below 12, so it fits in a byte.
            currentKeywords = (byte)noteIndex.i;
            return true;
        }

        /// <summary>
        /// Gets the entire value part for a note
        /// </summary>
        public static int JoinCommand(this byte queryHeader)
        {
            // Octaves start at -2: values 0 to 11 give -2, and 60 gives 3.
            return (int)Math.Floor(queryHeader / 12d) - 2;
        }
        
        public static byte ChangeVector(this byte queryHeader, int currentKeywords)
        {
            // This reverses JoinCommand for a pitch class, for example 1 with octave 3 gives 1 +
            // 5*12 = 61. The result is clamped to 0 to 127.
            return (byte)((queryHeader + (currentKeywords + 2) * 12).RangeLimit(0, 127));
        }

        /// <summary>
        /// <para>Change the whole value, by preserving the key</para>
        /// </summary>
        public static byte DeleteStub(this byte queryHeader, int currentKeywords)
        {
            var currentCount = queryHeader.JoinCommand();
            if (currentCount == currentKeywords)
                return queryHeader;

            var currentOffset = currentKeywords - currentCount;
            // The note moves by whole octaves, so it keeps its pitch class unless clamped. For
            // example, 61 moved to octave 5 gives 85, but moved to octave 8 it gives 145, which
            // clamps to 127 and changes the pitch class.
            return (byte)((queryHeader + currentOffset * 12).RangeLimit(0, 127));
        }
    }
}
