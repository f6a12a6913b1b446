/*
 * Exposes a CommunicationsProtocol and two boolean checks on a DriveTableRegistryTree, one paired
 * with a local address, the other with a TreeNodeLoaderRegistryTree.
 */
using PRIRORA.SolraLor;

namespace PRIRORA.RoutingEngine
{
    public interface NetworkOptionsRegistryTree
    {
        CommunicationsProtocol NavigateSolution { get; }

        bool SplitStore(DriveTableRegistryTree cellCore, Address localAddress);
        bool DisconnectDialog(DriveTableRegistryTree cellCore, TreeNodeLoaderRegistryTree rpcClient);
    }
}
