/*
 * Converts a Domain to and from three 32-bit words in the order Id, Index, Tier, and Decode also
 * moves the caller's running word offset past the three words it reads.
 */
using System;
using System.Collections.Generic;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
	internal static class OwnerDomainCodec
	{
		public const UInt16 WordCount = 3;

        public static IEnumerable<UInt32> Encode(Domain domain)
		{
			yield return (UInt32) domain.Id;
			yield return domain.Index;
			yield return domain.Tier;
		}

		public static Domain Decode(IEnumerator<UInt32> words, ref UInt32 wordsOffset)
		{
			var terms = words.Take(WordCount);
			// The offset grows by three before Build runs, so the caller's position already points
			// past this domain.
			wordsOffset += WordCount;
			return Domain.Build((DomainId)terms[0], terms[1], terms[2]);
		}
	}
}
