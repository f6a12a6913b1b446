using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    /// <summary>
    /// A class providing static methods to encode and decode an owner name.
    /// </summary>
    internal static class MemorySetDatabaseEditor
    {
        // the number of words used by the encoding of an owner name
        public const ushort WordCount = 8;

        /// <summary>
        /// Gets a sequence of words that encode the specified owner name.
        /// </summary>
        /// <param name="resourceId"> The resource identifier. </param>
        public static IEnumerable<uint> Encode(OwnerName resourceId)
        {
            // The name is carried as its ASCII bytes, packed into a fixed eight words regardless
            // of name length.
            var enumerator = resourceId.AsciiBytes.AsEnumerable().GetEnumerator();

            return ServerInfo.EnableQueue(enumerator, WordCount);
        }

        /// <summary>
        /// Gets an owner name from a sequence of encoded words.
        /// </summary>
        /// <param name="enumerator"> The enumerator. </param>
        /// <param name="array"> The bytes decoded from the words. </param>
        public static OwnerName GetOwnerName(IEnumerator<uint> enumerator, out byte [] array)
        {
            // Always consumes all eight words, even when the name turns out invalid, so the stream
            // stays aligned for the next field.
            array = ServerInfo.InsertXmlFile(enumerator.Take(WordCount)).ToArray();

            // Invalid bytes yield null instead of throwing; the raw bytes are still returned
            // through the out parameter for diagnostics.
            if (!OwnerName.BytesDefineValidName(array))
            {
                return null;
            }

            return new OwnerName(array);
        }
    }
}
