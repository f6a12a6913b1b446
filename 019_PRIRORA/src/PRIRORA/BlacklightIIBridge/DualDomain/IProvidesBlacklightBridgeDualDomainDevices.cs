using PRIRORA.DualDomainRouting;


namespace PRIRORA.BlacklightIIBridge.DualDomain
{
    /// <summary>
    /// The dual domain configurations of the Blacklight bridge devices, one per Blacklight port
    /// (exported by the Blacklight bridge configuration manager).
    /// </summary>
    public interface IProvidesBlacklightBridgeDualDomainDevices
        : IProvidesDualDomainDevices
    {
    }
}
