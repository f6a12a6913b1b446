/*
 * Splits an OwnerId's 64-bit value into two 32-bit words, high half first, and rebuilds it from
 * two big-endian words read from a stream, mapping an all-zero pair to OwnerId.None.
 */
using System.IO;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.UtilsLib;
using System.Collections.Generic;
using System;
using System.Linq;

namespace PRIRORA.WelveZo.Implementation
{
    internal static class ComponentStackDirectoryManager
    {
        public const ushort captionID = 2;

        public static IEnumerable<UInt32> ReplaceDomain(OwnerId ownerId)
        {
            PriroraAssert.Assert(ownerId != null);
            // The high word comes first because DisconnectEditor treats the first word read as the
            // high part.
            yield return WordFromOwnerIdHighHalf(ownerId);
            yield return WordFromOwnerIdLowHalf(ownerId);
        }

        private static UInt32 WordFromOwnerIdHighHalf(OwnerId ownerId)
        {
            PriroraAssert.Assert(ownerId != null);
            return (UInt32)(ownerId.Value >> 32);
        }

        private static UInt32 WordFromOwnerIdLowHalf(OwnerId ownerId)
        {
            PriroraAssert.Assert(ownerId != null);
            return (UInt32)ownerId.Value;
        }

        public static OwnerId DisconnectEditor(BinaryReader reader)
        {
            PriroraAssert.Assert(reader != null);
            var words = Enumerable.Range(0, 2).Select
                (_ => reader.ReadUInt32BigEndian()).ToArray();

            return BatchBuildServer(words[0], words[1]);
        }

        public static OwnerId BatchBuildServer(uint highPart, uint lowPart)
        {
            if (highPart == 0 && lowPart == 0)
            {
                return OwnerId.None;
            }
            else
            {
                // Widening to UInt64 before shifting is required, because in C# a 32-bit operand
                // shifted by 32 is left unchanged. For example, high 5 and low 7 give
                // 0x0000000500000007.
                return new OwnerId(((UInt64)highPart << 32) | lowPart);
            }
        }
    }
}
