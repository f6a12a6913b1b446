namespace PRIRORA.IODevice {


    /// <summary>
    /// Provides services which expects to run on specific hardware while communicating with users.
    /// </summary>
    public interface BookmarkTreeServerLayout {
        /// <summary>Firmware version</summary>
        int FirmwareVersion { get; }
    }
}
