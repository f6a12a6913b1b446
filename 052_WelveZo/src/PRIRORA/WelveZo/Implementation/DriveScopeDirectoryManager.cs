/*
 * Converts an OwnerName to eight words of four ASCII bytes each, and reads eight big-endian words
 * back into 32 name bytes, returning null when those bytes are not a valid name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    internal static class DriveScopeDirectoryManager
    {
        public const ushort captionID = 8;

        public static IEnumerable<UInt32> ReplaceDomain(OwnerName ownerName)
        {
            PriroraAssert.Assert(ownerName != null);
            return Enumerable.Range(0, 8).Select(x =>
            {
                var bytes = new byte[4];
                // AsciiBytes must hold at least 32 bytes, or Array.Copy throws for the later
                // groups.
                Array.Copy(ownerName.AsciiBytes, x * 4, bytes, 0, 4);
                Array.Reverse(bytes);
                return BitConverter.ToUInt32(bytes, 0);
            });
        }

        public static OwnerName ConnectToolbox(BinaryReader reader, out byte[] nameBytes)
        {
            PriroraAssert.Assert(reader != null);
            nameBytes = Enumerable.Range(0, 8)
                .SelectMany(n => BitConverter.GetBytes(reader.ReadUInt32BigEndian()).Reverse()).ToArray();
            if (OwnerName.BytesDefineValidName(nameBytes))
            {
                return new OwnerName(nameBytes);
            }
            else
            {
                return null;
            }
        }
    }
}
