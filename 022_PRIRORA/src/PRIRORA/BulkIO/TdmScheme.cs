namespace PRIRORA.BulkIO
{
    /// <summary>
    /// Represents possible schemes for TDM data.
    /// </summary>
    public enum TdmScheme
    {
        /// <summary>
        /// Port type 1: each word is one channel.
        /// Port type 2: each 64-bit word contains channel 1 and channel2..
        /// </summary>
        InterleavedPorts = 0,

        /// <summary>
        /// Port type 2 only: each half of a 64-bit word is one channel.
        /// </summary>
        Block = 1
    }
}
