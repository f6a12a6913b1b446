namespace PRIRORA.IODevice
{
    /// <summary>
    /// Represents the set of argument for the a specifc device driver.
    /// </summary>
    public interface ToolboxEventArgs
    {
        /// <summary>
        /// Gets the firmware version of the device driver.
        /// </summary>
        int FirmwareVersion { get; }
    }
}
