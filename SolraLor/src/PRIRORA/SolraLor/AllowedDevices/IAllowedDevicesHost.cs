namespace PRIRORA.SolraLor.AllowedDevices
{
    /// <summary>
    /// A host of devices that tells the allowed devices database the name of the device it hosts
    /// under a host id, the name the allowed devices list knows the device by.
    /// </summary>
    public interface IAllowedDevicesHost
    {
        /// <summary>
        /// The name of the device hosted under the (set) host id, or null if none is.
        /// </summary>
        string GetDeviceName(HostID hostId);
    }
}
