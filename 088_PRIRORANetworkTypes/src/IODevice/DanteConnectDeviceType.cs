namespace PRIRORA.NetworkTypes.IODevice
{
    /// <summary>
    /// The type of discovered Dante Connect device.
    /// </summary>
    public enum DanteConnectDeviceType
    {
        /// <summary>
        /// The values are explicit device codes.
        /// </summary>
        None = 0x00,
        VTE1 = 0x01
    }
}
