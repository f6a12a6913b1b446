/*
 * Network reachability of a node; Unknown is the default value zero.
 */
namespace PRIRORA.DanteDotNet.Browsing
{
    public enum NodeNetworkStatus
    {
        Unknown,
        Offline,     
        Online
    }
}
