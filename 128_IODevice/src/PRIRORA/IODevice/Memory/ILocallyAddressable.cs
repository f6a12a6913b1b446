namespace PRIRORA.IODevice.Memory
{
    /// <summary>
    /// The address is local, so the absolute location is the daisy chain element's base plus
    /// LocalAddress.
    /// </summary>
    public interface ILocallyAddressable
    {
        /// <summary>
        /// An address, relative to the current memory context's <see cref="IDaisyChainable.DaisyChainElement"/>
        /// base address.
        /// </summary>
        uint LocalAddress { get; }

        /// <summary>
        /// Maximum number of words available from this memory location.
        /// </summary>
        ushort MaxWords { get; }
    }
}
