/*
 * Two states, BusIn at 0 and BusOut at 1, each with menu header text.
 */
namespace PRIRORA.NetworkTypes
{
    public enum BusLeaderStatus
    {
        [MenuItemHeader("Bus In")]
        BusIn,
        [MenuItemHeader("Bus Out")]
        BusOut
    }
}
