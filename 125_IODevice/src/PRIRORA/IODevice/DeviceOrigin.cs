namespace PRIRORA.IODevice
{
    /// <summary>
    /// The device's method of entry on the host's <see cref="IODevice.DeviceCollection"/>
    /// </summary>
    public enum DeviceOrigin
    {
        /// <summary>
        /// Origin is unknown.
        /// </summary>
        Unknown,

        /// <summary>
        /// The device has been forcibly added.
        /// </summary>
        Forced,

        /// <summary>
        /// The device has been loaded form the store.
        /// </summary>
        Loaded,

        /// <summary>
        /// The device has been detected over the device collection.
        /// </summary>
        Detected
    }
}
