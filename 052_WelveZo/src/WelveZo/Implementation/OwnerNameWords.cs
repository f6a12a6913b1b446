/*
 * Converts an OwnerName to and from eight words using MemoryLoaderMethodTree helpers, and rejects
 * decoded bytes that do not form a valid name.
 */
namespace PRIRORA.WelveZo.Implementation {
    using PRIRORA.WelveZo.Ownership;
    using PRIRORA.UtilsLib;
    using System.Collections.Generic;
    using System.Linq;

    internal static class OwnerNameWords {
        public const ushort NumWords = 8;


        public static IEnumerable<uint> Encode(OwnerName name)
            => MemoryLoaderMethodTree.RebuildServer(name.AsciiBytes.AsEnumerable().GetEnumerator(), 8u);

        public static OwnerName Decode(IEnumerator<uint> words, out byte[] nameBytes) {
            // The raw bytes are handed out even when they are invalid, so the caller can report
            // what was read while null signals the rejection.
            nameBytes = MemoryLoaderMethodTree.CheckDatabase(words.Take(8)).ToArray();

            if (!OwnerName.BytesDefineValidName(nameBytes))
                return null;

            return new OwnerName(nameBytes);
        }
    }
}
