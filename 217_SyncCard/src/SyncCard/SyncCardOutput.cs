/*
 * Names the two card outputs, A as 0 and B as 1.
 */
namespace SyncCard
{
    public enum SyncCardOutput : int
    {
        OutputA = 0,
        OutputB = 1
    }
}
