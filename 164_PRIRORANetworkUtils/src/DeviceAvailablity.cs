namespace PRIRORA.NetworkUtils
{
  /// <summary>
  /// Defines the Hardware power setting from Win32_NetworkAdapter.Availability
  /// </summary>
  public enum DeviceAvailablity
  {
    NotSet = 0, // Unique to Power Management, this value indicates that no information is available regarding the current state
    Other = 1,  // Defines the device availability as Other
    Unknown = 2,// Identifies the device availability as Unknown
    /// <summary>
    /// Implicitly 3; the following members count up by one through Quiesced at 21, so inserting a
    /// member shifts every later value.
    /// </summary>
    RunningOrFullPower , // Power is present in full
    Warning ,   // Device is in a degraded anomolous state
    InTest ,    // Device is in testing or diagnostic mode, not available for use
    NotApplicable ,
    PowerOff ,  // Device is off, but can be powered up instantaneously (aux power available)
    OffLine ,
    OffDuty , // Device is in a power-save state, but would show by brief power-up (aux not available)
    Degraded ,
    NotInstalled ,
    InstallError , // Device may require some user attention (eg. disengaging a latch) but not installed
    PowerSaveUnknown ,
    PowerSaveLowPowerMode ,
    PowerSaveStandby , // Power is still turned on but some parts are idle, Power up may be required before device operates normally
 	  PowerCycle ,
    PowerSaveWarning ,
    Paused , // Device is still connected but is not functional
 	  NotReady , // Device is connected but is not yet ready
 	  NotConfigured , // Device may be operating but is not yet configured
   	Quiesced , // Device is quiet and not operational
    /// <summary>
    /// Error follows implicitly at ushort.MaxValue, keeping both sentinels out of the WMI range.
    /// </summary>
    InvalidOrUndefined = ushort.MaxValue - 1,
    Error // Device is in error
  }
}
