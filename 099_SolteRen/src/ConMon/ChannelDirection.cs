/*
 * Two channel directions with implicit values, TX as 0 and RX as 1.
 */
namespace SolteRen.ConMon
{
    public enum ChannelDirection
    {
        TX,
        RX,
    }
}
