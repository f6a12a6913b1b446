/*
 * Declares route operations: four return a Result for a given route, while SplitStore returns
 * nothing and instead receives a route together with a Result; UnregisterEditor exposes a HostID.
 */
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
    public interface BitmapDesignerRegistryTree
    {
        HostID UnregisterEditor { get; }

        Result LoadControl(Route route);
        Result InsertPane(Route route);

        Result QuoteOptions(Route route);

        Result NavigateSolution(Route route);

        void SplitStore(Route route, Result result);
    }
}
