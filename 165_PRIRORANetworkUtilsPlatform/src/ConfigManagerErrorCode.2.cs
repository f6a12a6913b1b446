namespace PRIRORA.NetworkUtils.Platform
{
    /// <summary>
    /// An enumeration that represents the Configuration Manager error codes for a Win32_PnPEntity,
    /// which represents adapter hardware.
    /// </summary>
    public enum ConfigManagerErrorCode
    {
        /// <summary>
        /// Device is working properly.
        /// </summary>
        DeviceOk = 0,

        /// <summary>
        /// Device is not configured correctly.
        /// </summary>
        DeviceNotConfiguredCorrectly = 1,

        /// <summary>
        /// Windows cannot load the driver for this device.
        /// </summary>
        CannotLoadDriver = 2,

        /// <summary>
        /// Driver for this device might be corrupted, or the system may be low on memory or other
        /// resources.
        /// </summary>
        DriverCorruptedOrLowResources = 3,

        /// <summary>
        /// Device is not working properly. One of its drivers or the registry might be corrupted.
        /// </summary>
        DeviceOrRegistryCorrupted = 4,

        /// <summary>
        /// Driver for the device requires a resource that Windows cannot manage.
        /// </summary>
        DriverResourceError = 5,

        /// <summary>
        /// Boot configuration for the device conflicts with other devices.
        /// </summary>
        BootConfigConflict = 6,

        /// <summary>
        /// Cannot filter.
        /// </summary>
        CannotFilter = 7,

        /// <summary>
        /// Driver loader for the device is missing.
        /// </summary>
        LoaderMissing = 8,

        /// <summary>
        /// Device is not working properly because the controlling firmware is reporting the resources
        /// for the device incorrectly.
        /// </summary>
        FirmwareError = 9,

        /// <summary>
        /// Device cannot start. Try upgrading the firmware or related BIOS for this device.
        /// </summary>
        DeviceCannotStart = 10,

        /// <summary>
        /// Device failed.
        /// </summary>
        DeviceFailed = 11,

        /// <summary>
        /// Windows cannot determine all of the resources available in your system for this device.
        /// </summary>
        NotEnoughFreeResources = 12,

        /// <summary>
        /// Windows cannot verify the device's resources.
        /// </summary>
        CannotVerifyResources = 13,

        /// <summary>
        /// Device cannot work properly until the computer restarts the OS.
        /// </summary>
        OsRestartNeededForDevice = 14,

        /// <summary>
        /// Device is not working properly due to a possible re-enumeration problem.
        /// </summary>
        ReEnumerationProblem = 15,

        /// <summary>
        /// Windows cannot identify all of the resources that the device uses.
        /// </summary>
        CannotIdentifyREsources = 16,

        /// <summary>
        /// Device is requesting an unknown resource type.
        /// </summary>
        UnknownResourceType = 17,

        /// <summary>
        /// Device drivers must be reinstalled.
        /// </summary>
        DriverReinstallNeeded = 18,

        /// <summary>
        /// Failure using the VxD loader.
        /// </summary>
        VxdLoaderFailure = 19,

        /// <summary>
        /// Registry might be corrupted.
        /// </summary>
        RegistryPossblyCorrupt = 20,

        /// <summary>
        /// System failure: Try changing the driver for this device. If that does not work, see your
        /// hardware documentation. Windows is removing this device.
        /// </summary>
        DriverFailureOsIsRemovingDevice = 21,

        /// <summary>
        /// Device is disabled.
        /// </summary>
        DeviceIsDisabled = 22,

        /// <summary>
        /// System failure: Try changing the driver for this device. If that doesn't work, see your
        /// hardware documentation.
        /// </summary>
        DriverFailure = 23,

        /// <summary>
        /// Device is not present, not working properly, or does not have all of its drivers installed.
        /// </summary>
        DeviceNotPresent = 24,

        /// <summary>
        /// Device is not present, not working properly, or does not have all of its drivers installed.
        /// (Windows is currently setting up this device.)
        /// </summary>
        DeviceBeingSetupByWindowsCode25 = 25,

        /// <summary>
        /// Device is not present, not working properly, or does not have all of its drivers installed.
        /// (Windows is currently setting up this device.)
        /// </summary>
        DeviceBeingSetupByWindowsCode26 = 26,

        /// <summary>
        /// Device has no valid log configuration.
        /// </summary>
        NoValidLogConfiguration = 27,

        /// <summary>
        /// Device drivers are not installed.
        /// </summary>
        DeviceDriversNotInstalled = 28,

        /// <summary>
        /// Device is disabled. The device firmware did not provide the required resources.
        /// </summary>
        DeviceFirmwareResourceError = 29,

        /// <summary>
        /// Device is using an IRQ resource that another device is using.
        /// </summary>
        DeviceIrqConflict = 30,

        /// <summary>
        /// Device is not working properly. Windows cannot load the drivers required for this device.
        /// </summary>
        DeviceNotWorkingDriversNotLoaded = 31,

        /// <summary>
        /// An error occurred with the WMI output
        /// </summary>
        UnknownWmiValue = 0x7ffffffd,

        /// <summary>
        /// An error occurred with the WMI output
        /// </summary>
        InvalidOrError = 0x7ffffffe,

        /// <summary>
        /// Value not initialised
        /// </summary>
        Unset = 0x7fffffff
    }
}
