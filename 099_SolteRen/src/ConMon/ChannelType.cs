/*
 * Channel kinds numbered 0 to 8 in order, with None set apart at 65535, outside that run.
 */
namespace SolteRen.ConMon
{
    public enum ChannelType
    {
        Control = 0,
        Metering = 1,
        Status = 2,
        Broadcast = 3,
        Local = 4,
        Serial = 5,
        KeepAlive = 6,
        VendorBroadcast = 7,
        Monitoring = 8,
        None = 65535
    }
}
