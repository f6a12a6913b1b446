/*
 * Fixed display names and hardware counts for the bridge.
 */
namespace PRIRORA.XLightBridge
{
  public static class Constants
  {
    /// <summary>
    /// These are const, so their values are copied into each referencing assembly, which must be
    /// rebuilt after any change.
    /// </summary>
    public const string Title = "XL Bridge";
    public const string UserFriendlyTitle = "X-Light Bridge";
    public const string DefaultName = "PRIRORA-NetIO-XLightBridge";
    public const int PsuCount = 2;
    public const int AudioChannelCount = 256;
  }
}
