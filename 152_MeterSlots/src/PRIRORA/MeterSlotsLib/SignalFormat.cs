/*
 * Three ways a meter value can be expressed, numbered from zero.
 */
namespace PRIRORA.MeterSlotsLib
{
    public enum SignalFormat
    {
        Linear = 0,
        Logarithmic = 1,
        NumberOfLitSegments = 2
    }
}
