using PRIRORA.Htmb.Config;


namespace PRIRORA.TalbeVik
{
  /// <summary>
  /// This class extends <see cref="HardwarePlatform"/> with
  /// <c>static</c> <em>extension methods</em> for the enum values.
  /// 
  /// Defines the extension methods as <c>static</c> and with a first
  /// argument specifier of this type.
  /// </summary>
  public static class HardwarePlatformEx
  {
    /// <summary>
    /// <see langword="true" /> if the given value of this type is
    /// some type of embedded platform.
    /// </summary>
    /// <returns>
    /// <see langword="true" /> if this object is a
    /// <see cref="HardwarePlatform.TempestConsole"/> or
    /// <see cref="HardwarePlatform.TempestMeterBridge"/>, and
    /// <see langword="false" /> otherwise.
    /// </returns>
    public static bool IsEmbedded(this HardwarePlatform hardwarePlatform)
    {
      // Any other platform value, including one added to the enum later, counts as not embedded,
      // so a new embedded unit must be listed here to be treated as one.
      return ((hardwarePlatform == HardwarePlatform.TempestConsole)
              || (hardwarePlatform == HardwarePlatform.TempestMeterBridge));
    }
  }
}
