/*
 * Defines four statuses by declaration order, from None = 0 to Deleted = 3.
 */
namespace PRIRORA.NetworkTypes
{
    public enum ModificationStatus
    {
        None,
        Unsaved,
        Added,
        Deleted,
    }
}
