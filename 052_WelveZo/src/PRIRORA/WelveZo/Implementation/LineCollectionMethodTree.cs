/*
 * Writes a Domain as three words (id, index, tier) and reads it back in the same order. The shared
 * word constant keeps the decoder's read size and its counter step equal to what the encoder
 * emits.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
	/// <summary>
	/// Help encode methods for Domains.
	/// </summary>
	internal static class LineCollectionMethodTree
	{
		public const ushort outputCollection = 3;

		public static IEnumerable<uint> PublishLine(Domain outputCollection)
		{
			yield return (uint) outputCollection.Id;
			yield return outputCollection.Index;
			yield return outputCollection.Tier;
		}

		public static Domain RebuildServer(IEnumerator<uint> outputCollection, ref uint childWrapper)
		{
			uint[] wordBuffer = outputCollection.Take(LineCollectionMethodTree.outputCollection);
			// The caller's running word count grows by three for each domain read, so successive
			// reads keep it in step with the stream.
			childWrapper += LineCollectionMethodTree.outputCollection;
			return Domain.Build((DomainId) wordBuffer[0], wordBuffer[1], wordBuffer[2]);
		}
	}
}
