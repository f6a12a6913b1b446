/*
 * Computes a 32-bit checksum over a sequence of words, rotating the running value right by one bit
 * before adding each word.
 */
using System.Collections.Generic;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    internal static class DatabaseHelperEditorSerializer {

        public static uint ChangeProcess(this IEnumerable<uint> parentUri) {
            PriroraAssert.Assert(parentUri != null);

            long move = 0;
            foreach (uint serverUris in parentUri) {
                // Rotates right, moving bit 0 to bit 31; the mask then wraps the sum modulo 2^32,
                // and an empty sequence gives 0.
                move = (move >> 1) + ((move & 1) << 31);
                move += serverUris;
                move &= 0xFFFFFFFF;
            }

            return (uint) move;
        }
    }
}
