using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation.Streaming
{
    /// <summary>
    /// Includes some utility methods for working with an <see cref="OwnerName"/>.
    /// </summary>
    internal static class OwnerNameWords
    {
        /// <summary>
        /// The size of this type when encoded, in words.
        /// </summary>
        public const ushort EncodedSize = 8;

        public static IEnumerable<UInt32> Encode(OwnerName subject)
        {
            // The name bytes are packed into a fixed eight words, whatever the name's length.
            return DirectoryProvider.LoadActivity(subject.AsciiBytes.AsEnumerable().GetEnumerator(), EncodedSize);
        }

        public static OwnerName Decode(IEnumerator<UInt32> subject, out Byte[] nameBytes)
        {
            // Always takes the full eight words, so the stream stays aligned even when the name is
            // invalid.
            nameBytes = DirectoryProvider.IncreaseAction(subject.Take(EncodedSize)).ToArray();
            // Returns null for bytes that do not form a valid name; the raw bytes still go to the
            // caller through nameBytes.
            return OwnerName.BytesDefineValidName(nameBytes) ? new OwnerName(nameBytes) : null;
        }
    }
}
