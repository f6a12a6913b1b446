/*
 * Enumeration of nine named constants, numbered zero through eight by default.
 */
namespace PRIRORA.UtilsLib
{
    public enum EmulatorSerializer
    {
        currentFilter, wrapperList, previousMessage, activeVersion, propStoreMap, optionsSet, previousFilter, rootSession, lastSyncObject
    }
}
