namespace PRIRORA.NetworkTypes.IODevice
{
    /// <summary>
    /// An indication of how a management class prefers to handle discontinuous resources.
    /// </summary>
    public enum Arrangement
    {
        /// <summary>
        /// Not specified.
        /// </summary>
        Unspecified = 0,

        /// <summary>
        /// Handles a single unified resource in which assigned uses are layed out contiguously.
        /// </summary>
        Contiguous,

        /// <summary>
        /// Handles disparate collections of resources, with each collection laid out contiguously.
        /// </summary>
        Disparate
    }
}
