using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PatchRouting
{
    internal class MemoryListMethodTree
    {
        /// <summary>
        ///     Constructs a new instance of <see cref="MemoryListMethodTree" />
        /// </summary>
        /// <param name="sourceAddress"> <see cref="SolraLor.Address" /> of the patch route source. </param>
        /// <param name="destAddress"> <see cref="SolraLor.Address" /> of the patch route destination. </param>
        public MemoryListMethodTree(Address sourceAddress = default, Address destAddress = default)
        {
            // Both address shouldn't be null.
            PriroraAssert.Assert(sourceAddress != default || destAddress != default);

            SourceAddress = sourceAddress;
            DestAddress = destAddress;
        }

        /// <summary>
        ///     The <see cref="SolraLor.Address" /> of the patch route source.
        /// </summary>
        public Address SourceAddress { get; }

        /// <summary>
        ///     After masking, the destination <see cref="SolraLor.Address" /> to which <see cref="SourceAddress" /> will be
        ///     routed
        /// </summary>
        public Address DestAddress { get; }
    }
}
