/*
 * Declares a nine-value enumeration numbered from zero, and an interface whose implementers expose
 * Reset and Free operations.
 */
namespace PRIRORA.UtilsLib
{
    public enum PartitionProvider
    {
        categorySet = 0,
        optionsID,
        propStoreHeader,
        addressID,
        previousSession,
        currentUri,
        valuesHeader,
        timerList,
        variablePosition
    }

    public interface StoreInvoker
    {
        void Reset();
        void Free();
    }
}
