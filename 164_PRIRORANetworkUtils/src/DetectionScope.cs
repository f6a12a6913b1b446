namespace PRIRORA.NetworkUtils
{
  /// <summary>
  /// Defines which Remsi messages affect adapter detection
  /// </summary>
  public enum DetectionScope
  {
    /// <summary>
    /// Adapters will only be detected if magic network detection messages
    /// are relayed via Remsi
    /// </summary>
    LanOnly,
    /// <summary>
    /// Adapters will be detected if magic network detection messages are relayed
    /// via Remsi, or RENSAVIA50 AMS detection messages are sent. This should only be 
    /// used on Remsi servers
    /// </summary>
    All
  }
}
