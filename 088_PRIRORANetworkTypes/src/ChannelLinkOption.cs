/*
 * Six link options, with values 0 to 5 in listed order.
 */
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    public enum ChannelLinkOption
    {
        ZeroDecibels,
        NegativeInfinityDecibels,
        Reset,
        All,
        Suspend,
        Clear
    }
}
