/*
 * Writes an owner level as exactly one word and reads it back from the next word, so Decode is the
 * inverse of Encode.
 */
using System;
using System.Collections.Generic;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.UtilsLib;
using PRIRORA.WelveZo.Implementation;

namespace PRIRORA.WelveZo.Implementation
{
	internal static class OwnerLevelCodec
	{
		public const UInt16 WordCount = 1;

		public static IEnumerable<UInt32> Encode(UInt32 level)
		{
			yield return level;
		}

		public static UInt32 Decode(IEnumerator<UInt32> words)
		{
			return words.Take(1)[0];
		}
	}
}
