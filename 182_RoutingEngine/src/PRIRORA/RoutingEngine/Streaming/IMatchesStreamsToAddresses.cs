namespace PRIRORA.RoutingEngine.Streaming
{
    using PRIRORA.SolraLor;

    /// <summary>
    /// Denotes an implementing type matches streams to addresses.
    /// </summary>
    public interface IMatchesStreamsToAddresses
    {
        /// <summary>
        /// Denotes a specified Address is retrieved from a specified instance.
        /// </summary>
        /// <param name="stream">Stream instance.</param>
        /// <param name="address">An address.</param>
        /// <returns>Returns a value indicating whether the Address contributes to the specified instance.</returns>
        bool IsStreamUsingAddress(Stream stream, Address address);
    }
}
