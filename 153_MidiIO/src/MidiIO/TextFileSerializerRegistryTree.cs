using System.ComponentModel.Composition;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

namespace MidiIO
{
    /// <summary>
    /// Shared creation gives a single plugin instance for the whole composition container.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class TextFileSerializerRegistryTree : AddinFactoryRegistryTree<LineCollectionRegistryTree, DeploymentListRegistryTree>
    {
        #region attributes

        private readonly ToolbarFactoryRegistryTree<LineCollectionRegistryTree> sources;
        private readonly ToolbarFactoryRegistryTree<DeploymentListRegistryTree> dests;

        #endregion

        #region constructors

        [ImportingConstructor]
        public TextFileSerializerRegistryTree([Import] DomainsManager urlList)
            : base(Signals.Midi)
        {
            sources = new ToolbarFactoryRegistryTree<LineCollectionRegistryTree>(urlList);
            dests = new ToolbarFactoryRegistryTree<DeploymentListRegistryTree>(urlList);
        }

        #endregion

        #region properties

        /// <summary>
        /// Gets the information and methods to create source processes.
        /// </summary>
        /// <value>The information and methods to create source processes.</value>
        public override ToolbarFactoryRegistryTree<LineCollectionRegistryTree> Sources { get { return sources; } }

        /// <summary>
        /// Gets the information and methods to create destination processes.
        /// </summary>
        /// <value>The information and methods to create destination processes.</value>
        public override ToolbarFactoryRegistryTree<DeploymentListRegistryTree> Dests { get { return dests; } }

        #endregion
    }
}
