/*
 * Two modes for getting items: without or with merging requests.
 */
namespace PRIRORA.ProjectLib
{
    public enum ItemsGetMode
    {
        NoMergeRequests,
        MergeRequests
    }
}
