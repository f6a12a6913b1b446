/*
 * Declares FileCollection with two values: queryID is 0 and activeFont is 1.
 */
namespace PRIRORA.ConnectivityDiscoveryLib
{
    public enum FileCollection
    {
        queryID = 0,
        activeFont = 1
    }    
}
