/*
 * Store mode passed to StoreInSnapshot and MergeChanges to choose how values are written.
 */
namespace PRIRORA.GenericFunctionLib
{
    public enum StoreMode
    {
        StoreNew,
        StoreNewAll,
        StoreNewCurrent,
        StoreUpdateCurrent,
        StoreChangesFromCurrent,
        StoreModifyAbs,
        StoreModifyRel,
        StoreModifyCurAbs
    }
}
