using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PatchRouting
{
    /// <summary>
    /// One source and destination pair. At least one of the two addresses must be non-default.
    /// </summary>
    class ImageTreeEditorSerializer
    {
        public ImageTreeEditorSerializer(Address sourceAddress = default, Address destAddress = default)
        {
            // A default address on one side is allowed, e.g. a destination with no source.
            PriroraAssert.Assert(sourceAddress != default || destAddress != default);

            SourceAddress = sourceAddress;
            DestAddress = destAddress;
        }

        /// <summary>
        /// Address of the source device
        /// </summary>
        public Address SourceAddress { get; }

        /// <summary>
        /// Address of the destination device
        /// </summary>
        public Address DestAddress { get; }
    }
}
