/*
 * Splits an OwnerId's 64-bit value into two 32-bit words, high word first, and rebuilds it from
 * two big-endian words; an all-zero pair decodes to OwnerId.None rather than a new id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
	internal static class OwnerIdCodec
	{
		public const ushort SizeInWords = 2;

		public static IEnumerable<uint> Encode(OwnerId id)
		{
			PriroraAssert.Assert(id != null);
			yield return HighWord(id);
			yield return LowWord(id);
		}

        static uint HighWord(OwnerId id)
        {
			PriroraAssert.Assert(id != null);
			// Shifting right by 32 keeps the upper half, so a value of 0x0000000100000002 encodes
			// as high 1 and low 2.
			return (uint)(id.Value >> 32);
		}

		static uint LowWord(OwnerId id)
		{
			PriroraAssert.Assert(id != null);
			return (uint)id.Value;
		}

		public static OwnerId Decode(BinaryReader reader)
		{
            PriroraAssert.Assert(reader != null);
			// sizeof(ulong) / sizeof(uint) is 2, the same count as SizeInWords.
			var collection = Enumerable.Range(0, sizeof(ulong) / sizeof(uint)).Select(_ => BinaryReaderHelpers.ReadUInt32BigEndian(reader)).ToArray();
			return FromWords(collection[0], collection[1]);
		}

		public static OwnerId FromWords(uint high, uint low)
		{
			return high == 0 && low == 0 ? OwnerId.None : new OwnerId((ulong)high << 32 | (ulong)low);
		}
	}
}
