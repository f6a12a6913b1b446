namespace PRIRORA.MeterDataReceiverLib
{
    /// <summary>
    /// The message type in the first four bytes of a meter data packet's header: DSP meters as
    /// 4-byte float values, DAW meters as 3 bytes each (signal level, peak and overload). The
    /// numbers are those the meter data manager's generated DSP (0) and DAW (2) packets carry.
    /// </summary>
    public enum UDP_METER_MESSAGE_TYPES
    {
        FLOAT_VALUES = 0,
        DAWNOTIFICATIONVALUES = 2,
    }
}
