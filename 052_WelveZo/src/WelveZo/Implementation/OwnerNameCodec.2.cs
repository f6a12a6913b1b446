using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
	internal static class OwnerNameCodec
	{
		/// <summary>
		/// sizeof(uint) * 2 is 8 words, so a name takes 32 bytes, and AsciiBytes must hold at least
		/// that many or Array.Copy throws.
		/// </summary>
		public const ushort SizeInWords = sizeof(uint) * 2;

		public static IEnumerable<uint> Encode(OwnerName name)
		{
			PriroraAssert.Assert(name != null);
			return Enumerable.Range(0, SizeInWords)
				.Select(offset_in_words => 
				{
					byte[] wordval = new byte[sizeof(uint)];
					Array.Copy(name.AsciiBytes, offset_in_words * sizeof(uint), wordval, 0, sizeof(uint));
					// Decode reverses the bytes again after GetBytes, so the two reversals cancel
					// and the name bytes come back in their original order.
					Array.Reverse(wordval);
					return BitConverter.ToUInt32(wordval, 0);
				});
		}

		public static OwnerName Decode(BinaryReader reader, out byte[] bytes)
		{
            PriroraAssert.Assert(reader != null);
			bytes = Enumerable.Range(0, SizeInWords)
				.SelectMany(_ => BitConverter.GetBytes(BinaryReaderHelpers.ReadUInt32BigEndian(reader)).Reverse()).ToArray();
			// An invalid byte pattern yields null instead of an exception, while the raw bytes
			// still reach the caller through the out parameter.
			return OwnerName.BytesDefineValidName(bytes) ? new OwnerName(bytes) : null;
		}
	}
}
