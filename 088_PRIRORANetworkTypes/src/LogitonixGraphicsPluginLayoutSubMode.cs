/*
 * Defines two sub-mode values by declaration order: ChannelStrip = 0 and BusComp = 1.
 */
namespace PRIRORA.NetworkTypes
{
    public enum LogitonixGraphicsPluginLayoutSubMode
    {
        ChannelStrip,
        BusComp
    }
}
