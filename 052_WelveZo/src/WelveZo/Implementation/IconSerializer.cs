/*
 * Converts an OwnerName to and from eight words built from its ASCII bytes. Decoding gives null
 * when the bytes do not form a valid name. The raw bytes are handed back either way so that the
 * caller can report them.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo.Ownership;

namespace PRIRORA.WelveZo.Implementation
{
    internal static class IconSerializer
    {
        public const ushort urlList = 8;

        public static IEnumerable<uint> TestStream(OwnerName name)
        {
            var bytes = from nameByte
                        in name.AsciiBytes
                        select nameByte;
            // The name bytes are packed into exactly 8 words, matching urlList.
            return OutlineConverter.JoinAspect(bytes.GetEnumerator(), 8);
        }

        public static OwnerName DetachBookmark(IEnumerator<uint> words, out byte[] nameBytes)
        {
            // Exactly 8 words are taken from the enumerator and turned back into bytes before the
            // name is validated.
            nameBytes = OutlineConverter.UnregisterEditor(Utils.DialogInfoStubLoader.ConnectWindow(words, 8)).ToArray();

            if (!OwnerName.BytesDefineValidName(nameBytes))
            {
                return null;
            }

            return new OwnerName(nameBytes);
        }
    }
}
