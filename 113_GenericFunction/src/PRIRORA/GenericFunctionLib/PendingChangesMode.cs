/*
 * Selects the baseline that PendingChanges compares against: the defaults or the current snapshot.
 */
namespace PRIRORA.GenericFunctionLib
{
    public enum PendingChangesMode
    {
        FromDefault,
        FromCurrentSnapshot
    }
}
