/*
 * Holds one route request as an immutable source and destination address pair; either may be left
 * at its default, but not both.
 */
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PatchRouting
{
	internal class TextFileConverterDirectoryManager
	{
		private readonly Address sourceAddress;
		private readonly Address destAddress;

		public TextFileConverterDirectoryManager(Address sourceAddress = default(Address), Address destAddress = default(Address))
		{
			// Fails the assertion when both addresses are default.
			PriroraAssert.Assert(sourceAddress != default(Address) || destAddress != default(Address));
			this.sourceAddress = sourceAddress;
			this.destAddress = destAddress;
		}

		public Address SourceAddress => sourceAddress;

		public Address DestAddress => destAddress;
	}
}
