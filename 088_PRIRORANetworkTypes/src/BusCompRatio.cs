/*
 * Three ratio choices: Two is 0, Four is 1 and Twenty is 2.
 */
namespace PRIRORA.NetworkTypes
{
    public enum BusCompRatio
    {
        Two,
        Four,
        Twenty
    }
}
