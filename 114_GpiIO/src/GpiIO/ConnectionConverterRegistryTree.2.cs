using System.ComponentModel.Composition;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.GpioLib;

namespace PRIRORA.GpiIO
{
    /// <summary>
    /// Routing point for GPI endpoints.
    /// </summary>
    public sealed class PackageSettingsRegistryTree : ProjectTypeRegistryTree<EmulatorTableRegistryTree, SymbolAttributeRegistryTree>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PackageSettingsRegistryTree" /> class.
        /// </summary>
        public PackageSettingsRegistryTree()
        {
        }

        #endregion
    }

    /// <summary>
    /// Provides the GPI and GPO endpoints.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class GroupInfoRegistryTree : AddinFactoryRegistryTree<EmulatorTableRegistryTree, IconProviderRegistryTree>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GroupInfoRegistryTree"/> class.
        /// </summary>
        /// <param name="domainsManagerService">The domain manager service.</param>
        [ImportingConstructor]
        public GroupInfoRegistryTree([Import] DomainsManager domainsManagerService)
            : base(Signals.GPI_GPO)
        {
            // Both endpoint collections are built from the same imported domain manager.
            sources = new ToolbarFactoryRegistryTree<EmulatorTableRegistryTree>(domainsManagerService);
            dests = new ToolbarFactoryRegistryTree<IconProviderRegistryTree>(domainsManagerService);
        }

        #endregion

        #region Fields

        private readonly ToolbarFactoryRegistryTree<EmulatorTableRegistryTree> sources;
        private readonly ToolbarFactoryRegistryTree<IconProviderRegistryTree> dests;

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the GPI endpoints.
        /// </summary>
        /// <value>The sources.</value>
        public override ToolbarFactoryRegistryTree<EmulatorTableRegistryTree> Sources
        {
            get { return sources; }
        }

        /// <summary>
        /// Gets the GPO endpoints.
        /// </summary>
        /// <value>The dests.</value>
        public override ToolbarFactoryRegistryTree<IconProviderRegistryTree> Dests
        {
            get { return dests; }
        }

        #endregion
    }

}
