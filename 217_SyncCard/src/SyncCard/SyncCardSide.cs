/*
 * Names the card's two sides, primary as 0 and secondary as 1.
 */
namespace SyncCard
{
    public enum SyncCardSide : int
    {
        Primary = 0,
        Secondary = 1,
    }
}
