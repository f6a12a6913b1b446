/*
 * Numbers four card slots, 0 through 3, as int-backed values.
 */
namespace SyncCard
{
    public enum SyncCardSlot : int
    {
        Slot0 = 0,
        Slot1 = 1,
        Slot2 = 2,
        Slot3 = 3
    }
}
