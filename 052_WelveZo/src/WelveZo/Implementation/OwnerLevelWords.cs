/*
 * Stores an owner level as a single word holding the value unchanged, and Decode reads that one
 * word back from the enumerator.
 */
namespace PRIRORA.WelveZo.Implementation {
    using PRIRORA.UtilsLib;
    using System.Collections.Generic;
    using System.Linq;

    internal static class OwnerLevelWords {
        public const ushort NumWords = 1;


        public static IEnumerable<uint> Encode(uint level) {
            yield return level;
        }

        public static uint Decode(IEnumerator<uint> words) => words.Take(1)[0];
    }
}
