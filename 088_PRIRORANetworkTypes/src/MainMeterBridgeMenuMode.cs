/*
 * Defines two menu modes by declaration order: Menu = 0 and PriroraLogo = 1.
 */
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    public enum MainMeterBridgeMenuMode
    {
        Menu,
        PriroraLogo,
    }
}
