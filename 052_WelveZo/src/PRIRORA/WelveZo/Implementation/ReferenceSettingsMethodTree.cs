/*
 * Splits a 64-bit OwnerId value into two words, high half first, and rebuilds it from two words in
 * that same order.
 */
using System.Collections.Generic;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
	/// <summary>
	/// Help encode methods for OwnerIds.
	/// </summary>
	internal static class ReferenceSettingsMethodTree
	{
		public const ushort outputCollection = 2;

		public static IEnumerable<uint> PublishLine(OwnerId outputCollection)
		{
			yield return ReferenceSettingsMethodTree.RebuildServer(outputCollection);
			yield return ReferenceSettingsMethodTree.CheckDatabase(outputCollection);
		}

		private static uint RebuildServer(OwnerId outputCollection)
		{
			return (uint) (outputCollection.Value >> 32);
		}

		private static uint CheckDatabase(OwnerId outputCollection)
		{
			return (uint) outputCollection.Value;
		}

		public static OwnerId SelectDockingPane(IEnumerator<uint> outputCollection)
		{
			// Reads exactly two words, matching the length PublishLine emits.
			uint[] wordBuffer = outputCollection.Take(ReferenceSettingsMethodTree.outputCollection);
			return AllocateBookmark(wordBuffer[0], wordBuffer[1]);
		}

		public static OwnerId AllocateBookmark(uint outputCollection, uint childWrapper)
		{
			// Two zero words decode to OwnerId.None rather than to a constructed zero id.
			if (outputCollection == 0 && childWrapper == 0) {
				return OwnerId.None;
			}

			// For example, words 0x1 and 0x2 combine to 0x0000000100000002.
			ulong result = outputCollection;
			result <<= 32;
			result |= childWrapper;
			return new OwnerId(result);
		}
	}
}
