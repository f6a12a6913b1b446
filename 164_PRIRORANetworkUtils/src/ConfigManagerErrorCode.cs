/*
 * Device problem codes 0 to 31, plus three local sentinel values.
 */
namespace PRIRORA.NetworkUtils
{
  /// <summary>
  /// Matches Win32_PnPEntity.ConfigManagerErrorCode
  /// </summary>
  public enum ConfigManagerErrorCode
  {
    DeviceOk = 0,
    DeviceNotConfiguredCorrectly = 1,
    CannotLoadDriver = 2,
    DriverCorruptedOrLowResources = 3,
    DeviceOrRegistryCorrupted = 4,
    DriverResourceError = 5,
    BootConfigConflict = 6,
    CannotFilter = 7,
    LoaderMissing = 8,
    FirmwareError = 9,
    DeviceCannotStart = 10,
    DeviceFailed = 11,
    NotEnoughFreeResources = 12,
    CannotVerifyResources = 13,
    OsRestartNeededForDevice = 14,
    ReEnumerationProblem = 15,
    CannotIdentifyREsources = 16,
    UnknownResourceType = 17,
    DriverReinstallNeeded = 18,
    VxdLoaderFailure = 19,
    RegistryPossblyCorrupt = 20,
    DriverFailureOsIsRemovingDevice = 21,
    DeviceIsDisabled = 22,
    DriverFailure = 23,
    DeviceNotPresent = 24,
    DeviceBeingSetupByWindowsCode25 = 25,
    DeviceBeingSetupByWindowsCode26 = 26,
    NoValidLogConfiguration = 27,
    DeviceDriversNotInstalled = 28,
    DeviceFirmwareResourceError = 29,
    DeviceIrqConflict = 30,
    DeviceNotWorkingDriversNotLoaded = 31,
    /// <summary>
    /// The sentinels sit at the top of the int range, well away from the device codes: Unset is
    /// int.MaxValue, InvalidOrError is one below it, and UnknownWmiValue is two below.
    /// </summary>
    UnknownWmiValue = int.MaxValue - 2,
    InvalidOrError = int.MaxValue - 1,
    Unset = int.MaxValue
  }
}
