using PRIRORA.NetworkTypes;
using PRIRORA.Routing.Remote;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Fills registries by <see cref="AssignerRegularity"/>.
    /// </summary>
    public interface TeltanexStackRegistryTree
    {
        /// <summary>
        /// Fills the registry used for the UDP IO style.
        /// </summary>
        /// <param name="registry">The registry.</param>
        void UnregisterEditor(ActivityTableRegistryTree<AssignerRegularity> registry);

        /// <summary>
        /// Fills the registry used for the file IO style.
        /// </summary>
        /// <param name="registry">The registry.</param>
        void InsertPane(ActivityTableRegistryTree<AssignerRegularity> registry);
    }
}
