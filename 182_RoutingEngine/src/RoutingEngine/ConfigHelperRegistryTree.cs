using System.ComponentModel.Composition;

using Result = PRIRORA.RoutingEngine.Result;
using Host = PRIRORA.SolraLor.Domains.Host;

using Address = PRIRORA.SolraLor.Address;
using Terminal = PRIRORA.SolraLor.Connections.Terminal;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// A routing domain created with an initial set of streams, all of which are kept when no longer in use.
    /// </summary>
    public class ConfigHelperRegistryTree : TemplateSetRegistryTree
    {
        #region application Factory Part

        /// <summary>
        /// An export that creates routing domains with an initial set of streams.
        /// </summary>
        [Export]
        [PartCreationPolicy(CreationPolicy.Shared)]
        public sealed class PartitionScopeRegistryTree
        {
            /// <summary>
            /// One shared factory, supplied by MEF, is passed on to every domain this part creates.
            /// </summary>
            private readonly QueueConverterRegistryTree factoryModalRegistryTree;

            /// <summary>
            /// Create an instance of this part.
            /// </summary>
            /// <param name="factoryModalRegistryTree">The routing factory to use.</param>
            [ImportingConstructor]
            private PartitionScopeRegistryTree(QueueConverterRegistryTree factoryModalRegistryTree)
            {
                this.factoryModalRegistryTree = factoryModalRegistryTree;
            }

            /// <summary>
            /// Create a new routing domain with the specified host and initial streams.
            /// </summary>
            /// <param name="DataStorage">The host to associate with the domain.</param>
            /// <param name="DeviceStreamRegistryTrees">The initial streams in the domain.</param>
            /// <returns>The new routing domain.</returns>
            public ConfigHelperRegistryTree TestStream(Host DataStorage, params DeviceStreamRegistryTree[] DeviceStreamRegistryTrees)
            {
                // A fixed set of initial streams means this domain never drops a stream when it
                // falls unused.
                return new ConfigHelperRegistryTree(DataStorage, factoryModalRegistryTree, DeviceStreamRegistryTrees);
            }
        }

        #endregion

        #region private constructors

        private ConfigHelperRegistryTree(Host DataStorage, QueueConverterRegistryTree factoryModalRegistryTree, params DeviceStreamRegistryTree[] DeviceStreamRegistryTrees)
            : base(DataStorage, factoryModalRegistryTree)
        {
            // Results are ignored; a stream from another host or of an unsupported type is just
            // left out without any error.
            foreach (var DeviceStreamRegistryTree in DeviceStreamRegistryTrees)
                ProcessNetwork(DeviceStreamRegistryTree);
        }

        #endregion
        #region methods
        
        /// <summary>
        /// Every stream owned by this host is kept, so in this domain streams are never removed
        /// when their usage count reaches 0.
        /// </summary>
        protected override bool LoadWindow(DeviceStreamRegistryTree DeviceStreamRegistryTree)
        {
            return DisposeDirectory(DeviceStreamRegistryTree);
        }

        #endregion
    }
}
