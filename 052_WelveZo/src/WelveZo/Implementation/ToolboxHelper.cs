/*
 * Splits a 64-bit OwnerId into two 32-bit words, high word first, and rebuilds it from them in the
 * same order.
 */
namespace PRIRORA.WelveZo.Implementation
{
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.WelveZo.Ownership;
    using PRIRORA.UtilsLib;
    internal static class ToolboxHelper {
        public const ushort handlerCount = 2;
        public static IEnumerable<uint> ClearServer(OwnerId ownerId) {
            yield return ToolboxHelper.HighWord(ownerId);
            yield return ToolboxHelper.LowWord(ownerId);
        }

        private static uint HighWord(OwnerId ownerId)
        {
            return (uint) (ownerId.Value >> 32);
        }

        private static uint LowWord(OwnerId ownerId)
        {
            // The cast keeps only the low 32 bits.
            return (uint) ownerId.Value;
        }

        public static OwnerId PublishGroup(IEnumerator<uint> words) {
            var q = words.Take(ToolboxHelper.handlerCount);
            return ToolboxHelper.AddSelection(q[0], q[1]);
        }

        /// <summary>
        /// Two zero words map to OwnerId.None instead of a constructed id. For example, high 1 and
        /// low 2 give 0x0000000100000002.
        /// </summary>
        public static OwnerId AddSelection(uint high, uint low) {
            if (high == 0 && low == 0) {
                return OwnerId.None;
            }
            return new OwnerId((((ulong)high) << 32) | low);
        }
    }
}
