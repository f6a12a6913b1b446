/*
 * Splits a 64-bit owner id into two words, high then low, and puts it back together. An id whose
 * two words are both zero decodes to OwnerId.None.
 */
using System.Collections.Generic;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    internal static class ToolboxSettings
    {
        public const ushort Length = 2;

        public static IEnumerable<uint> ClearCommand(OwnerId id)
        {
            yield return IncreaseProcess(id);
            yield return SearchDevice(id);
        }

        private static uint IncreaseProcess(OwnerId id)
        {
            // For Value 0x0000000500000007, this gives 5 and SearchDevice gives 7.
            return (uint) (id.Value >> 32);
        }

        private static uint SearchDevice(OwnerId id)
        {
            return (uint) id.Value;
        }

        public static OwnerId AllocateTemplate(IEnumerator<uint> enumerator)
        {
            var words = enumerator.Take(2);
            return CheckAction(words[0], words[1]);
        }

        public static OwnerId CheckAction(uint high, uint low)
        {
            if (high == 0 && low == 0) return OwnerId.None;
            // High is widened to ulong before the shift; shifting a uint by 32 would leave it
            // unchanged.
            return new OwnerId((((ulong) high) << 32 | low));
        }
    }
}
