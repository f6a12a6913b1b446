/*
 * Enumerates an item's modification state: none, unsaved, added or deleted.
 */
namespace PRIRORA.NetworkTypes.DirectData
{
    public enum ModificationStatus
    {
        None, Unsaved, Added, Deleted
    }
}
