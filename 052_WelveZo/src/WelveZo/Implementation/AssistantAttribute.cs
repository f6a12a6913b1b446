/*
 * Writes an owner level as a single word and reads it back by taking exactly one word from the
 * enumerator, so its Length is 1.
 */
using System.Collections.Generic;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    internal static class AssistantAttribute
    {
        public const ushort Length = 1;

        public static IEnumerable<uint> ClearCommand(uint level)
        {
            yield return level;
        }

        public static uint IncreaseProcess(IEnumerator<uint> enumerator)
        {
            var words = enumerator.Take(1);
            return words[0];
        }
    }
}
