/*
 * Names the two card units, A as 0 and B as 1.
 */
namespace SyncCard
{
    public enum SyncCardUnit : int
    {
        UnitA = 0,
        UnitB = 1,
    }
}
