namespace PRIRORA.NetworkTypes.IODevice
{
    /// <summary>
    /// Specifies behaviour required of a class that has IO capabilities.
    /// </summary>
    public interface IHasCapabilities
    {
        /// <summary>
        /// The object that contains IO pertinent capabilities for an implementer of this interface.
        /// </summary>
        Capabilities Capabilities { get; }
    }
}
