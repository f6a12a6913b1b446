namespace PRIRORA.NetworkUtils.Platform
{
    /// <summary>
    /// Device Availability extracted from WMI for a network adapter.  These are the WMI states
    /// that can be set for a PnP device.
    /// </summary>
    public enum DeviceAvailablity
    {
        /// <summary>
        /// Default, not initialized
        /// </summary>
        NotSet = 0,

        /// <summary>
        /// Unknown state
        /// </summary>
        Other = 1,

        /// <summary>
        /// Unknown state
        /// </summary>
        Unknown = 2,

        /// <summary>
        /// Device is healthy
        /// </summary>
        RunningOrFullPower = 3,

        /// <summary>
        /// Warning state
        /// </summary>
        Warning = 4,

        /// <summary>
        /// Values 5 to 21 follow the WMI Availability numbering and must not be renumbered.
        /// </summary>
        InTest = 5,

        NotApplicable = 6,

        PowerOff = 7,

        OffLine = 8,

        OffDuty = 9,

        Degraded = 10,

        NotInstalled = 11,

        InstallError = 12,

        PowerSaveUnknown = 13,

        PowerSaveLowPowerMode = 14,

        PowerSaveStandby = 15,

        PowerCycle = 16,

        PowerSaveWarning = 17,

        Paused = 18,

        NotReady = 19,

        NotConfigured = 20,

        Quiesced = 21,

        /// <summary>
        /// Invalid or undefined
        /// </summary>
        InvalidOrUndefined = 65534,

        /// <summary>
        /// Error state
        /// </summary>
        Error = 65535
    }
}
