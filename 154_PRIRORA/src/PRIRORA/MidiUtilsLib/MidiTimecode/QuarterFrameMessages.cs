/*
 * Quarter frame piece types, numbered as the high nibble of each message byte.
 */
namespace PRIRORA.MidiUtilsLib.MidiTimecode
{
    internal enum QuarterFrameMessages
    {
        FrameNumberLsb = 0,
        FrameNumberMsb = 1,
        SecondLsb = 2,
        SecondMsb = 3,
        MinuteLsb = 4,
        MinuteMsb = 5,
        HourLsb = 6,
        RateAndHourMsb = 7
    }
}
