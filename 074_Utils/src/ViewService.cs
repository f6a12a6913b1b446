/*
 * Declares nine named values numbered zero to eight; the first three share AddinType's names.
 */
namespace PRIRORA.UtilsLib
{
    public enum ViewService
    {
        currentData,
        lockEnabled,
        lastOptions,
        lastWrapper,
        windowHeader,
        variableCount,
        nextLock,
        lastWindow,
        namesDisposed
    }
}
