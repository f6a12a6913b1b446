/*
 * Defines solo sources with explicit values: PreFilter = 0, then Low, Mid and High as 1 to 3.
 */
namespace PRIRORA.NetworkTypes
{
    public enum MultiBandCompSoloSource
    {
        PreFilter = 0,
        Low = 1,
        Mid = 2,
        High = 3
    }
}
