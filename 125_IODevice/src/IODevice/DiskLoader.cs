namespace PRIRORA.IODevice
{
    using PRIRORA.UtilsLib;

    /// <summary>
    ///  Represent a source for replication of data with slave devices.
    /// </summary>
    public interface DiskLoader
    {
        /// <summary>
        /// Gets or sets a value indicating whether this instance is logical master.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is logical master; otherwise, <c>false</c>.
        /// </value>
        bool DetachWindow { get; set; }

        /// <summary>
        /// Gets the index in the chain between this instances and the real master (bus or daisy chain).
        /// In the same manner is the distance to the real master.
        /// </summary>
        /// <value>
        /// The index in chain.
        /// </value>
        ushort IndexInChain { get; }
    }
}
