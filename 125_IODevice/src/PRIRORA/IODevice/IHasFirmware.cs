namespace PRIRORA.IODevice
{
    /// <summary>
    /// Interface which indicates that this driver has firmware, and establishes a contract by which
    /// to report the firmware version.
    /// </summary>
    public interface IHasFirmware
    {
        /// <summary>
        /// Firmware version
        /// </summary>
        int FirmwareVersion { get; }
    }
}
