namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation
{
    /// <summary>
    /// Flags detailing indicating the meaningful match data that was used to resolve a match for a particular device.
    /// </summary>
    [System.Flags]
    public enum ResolutionFlags
    {
        /// <summary>
        /// No resolution.
        /// </summary>
        None = 0,

        /// <summary>
        /// The resolution is based on a matching a device (configuration) UID to the device.
        /// </summary>
        Id = 1 << 0,

        /// <summary>
        /// The resolution is based on a match the a <see cref="DanteDeviceDriver.DeviceName"/> of a device.
        /// </summary>
        Name = 1 << 1
    }
}
