namespace PRIRORA.SolraLor.Connections
{
    /// <summary>
    /// Allocates channels of a protocol's connections.
    /// </summary>
    public interface IAllocatesChannels
    {
        /// <summary>
        /// Fills in the request; false when nothing could be allocated.
        /// </summary>
        bool Allocate(AllocationSpecifier allocationSpecifier);
    }
}
