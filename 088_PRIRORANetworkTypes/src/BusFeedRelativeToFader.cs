/*
 * Unknown is 0, then BeforeFader is 1 and AfterFader is 2.
 */
namespace PRIRORA.NetworkTypes
{
    public enum BusFeedRelativeToFader
    {
        Unknown = 0,
        BeforeFader,
        AfterFader
    }
}
