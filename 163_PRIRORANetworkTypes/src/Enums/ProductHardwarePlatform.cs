/*
 * Lists the hardware platforms a product can run on, PC through meterbridge.
 */
namespace PRIRORA.NetworkTypes.Enums
{
  public enum ProductHardwarePlatform
  {
    PC,
    LiveConsole,
    BroadcastConsole,
    BroadcastMeterbridge,
  }
}
