/*
 * Lists two gate traffic-light meter styles, numbered explicitly from zero.
 */
namespace PRIRORA.MeterSlotsLib
{
    public enum GateTrafficLightMeterStyle
    {
        Drawmer = 0,
        CSeries = 1,
    }
}
