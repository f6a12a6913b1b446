/*
 * Storage kinds handed to MakeGenericStorage when a switch is built; switch and read-only
 * functions default to NoStorage.
 */
namespace PRIRORA.GenericFunctionLib
{
    public enum GenericFunctionStorageClass
    {
        ShowfileStorage,

        ClearOnlyShowfileStorage,

        ConsoleStorage,

        NoStorage,

        SnapshotStorage,

        OffsetRealSnapshotStorage,

        FactorRealSnapshotStorage,

        MementoFileStorage,

        ClearOnlyMementoFileStorage

    }
}
