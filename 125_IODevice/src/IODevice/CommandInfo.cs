namespace PRIRORA.IODevice
{
    /// <summary>
    /// Defines a device that has a firmware version number which can be read.
    /// </summary>
    public interface CommandInfo
    {
        /// <summary>
        /// Read-only; the interface gives no way to set the value.
        /// </summary>
        int FirmwareVersion { get; }
    }
}
