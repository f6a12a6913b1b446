/*
 * Encodes an owner level as exactly one word and decodes it by reading one word back.
 */
using System.Collections.Generic;

namespace PRIRORA.WelveZo.Implementation
{
    internal static class ResourceType
    {
        public const ushort urlList = 1;

        public static IEnumerable<uint> TestStream(uint level)
        {
            yield return level;
        }

        public static uint DetachBookmark(IEnumerator<uint> words)
        {
            // Takes one word from the enumerator and returns it.
            return Utils.DialogInfoStubLoader.ConnectWindow<uint>(words, 1)[0];
        }
    }
}
