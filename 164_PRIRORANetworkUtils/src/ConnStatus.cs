namespace PRIRORA.NetworkUtils
{
  // this is here because it has to be the same as the equivalent WMI property, and it doesn't come from
  // a dll, like the other WMI enums
  public enum ConnStatus
  {
    Disconnected = 0,
    Connecting = 1,
    Connected = 2,
    Disconnecting = 3,
    HardwareNotPresent = 4,
    HardwareDisabled = 5,
    HardwareMalfunction = 6,
    MediaDisconnected = 7,
    Authenticating = 8,
    AuthenticationSucceeded = 9,
    AuthenticationFailed = 10,
    InvalidAddress = 11,
    CredentialsRequired = 12,

    /// <summary>
    /// Placed at the ushort maximum to stay clear of the WMI status values 0 to 12.
    /// </summary>
    OtherUnknown = ushort.MaxValue
  }
}
