/*
 * Converts a Domain to and from three 32-bit words in the fixed order id, index, tier; Decode
 * reads exactly SizeInWords big-endian words from the reader and hands them to Domain.Build in
 * that same order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
	static class DomainCodec
	{
		public const ushort SizeInWords = 3;
		
		public static IEnumerable<uint> Encode(Domain domain)
		{
			PriroraAssert.Assert(domain != null);
			yield return (uint)domain.Id;
			yield return domain.Index;
			yield return domain.Tier;
		}

		public static Domain Decode(BinaryReader reader)
		{
			PriroraAssert.Assert(reader != null);
			var collection = Enumerable.Range(0, SizeInWords).Select(_ => BinaryReaderHelpers.ReadUInt32BigEndian(reader)).ToArray();
			return Domain.Build((DomainId)collection[0], collection[1], collection[2]);
		}
	}
}
