/*
 * Declares three named values, currentData, lockEnabled and lastOptions, implicitly numbered zero
 * to two.
 */
namespace PRIRORA.UtilsLib
{
    public enum AddinType
    {
        currentData,
        lockEnabled,
        lastOptions
    }
}
