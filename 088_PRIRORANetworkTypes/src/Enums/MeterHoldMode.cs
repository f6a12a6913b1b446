/*
 * Meter hold modes: Off as the default 0, Timed, or Infinite.
 */
namespace PRIRORA.NetworkTypes.Enums
{
    public enum MeterHoldMode
    {
        Off,
        Timed,
        Infinite
    }
}
