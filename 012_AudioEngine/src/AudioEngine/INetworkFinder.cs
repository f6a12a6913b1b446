/*
 * Exposes one write-only boolean, FindNetwork, with no getter.
 */
namespace AudioEngine
{
    internal interface INetworkFinder
    {
        bool FindNetwork { set; }
    }
}
