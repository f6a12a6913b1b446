using System.Collections.Generic;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.IOCard
{
    /// <summary>
    /// Defines a block of configuration & control that exists within a server.
    /// </summary>
    public interface ConnectionStackRegistryTree : BuilderContextRegistryTree.LineHelperRegistryTree
    {
        /// <summary>
        /// Gets the hosted IO-cards of this family.
        /// </summary>
        AddinLoaderRegistryTree[] HostedIOCards { get; }

        /// <summary>
        /// Gets the database connection through which access to client
        /// objects is provided.
        /// </summary>
        DockingPaneTreeRegistryTree ConnectActivity { get; }

        /// <summary>
        /// Gets the Attention setting common to all IOCards.
        /// </summary>
        DiskProviderRegistryTree AttentionClearAll { get; }

        /// <summary>
        /// Disables the items of the specified IOCard matching the specified set of IOs.
        /// </summary>
        /// <param name="hostedDevice">The IOCard whose items are to be disabled.</param>
        /// <param name="states">The set of IOs whose items will be disabled.</param>
        DeviceListRegistryTree[] DisableResource(AddinLoaderRegistryTree hostedDevice, IEnumerable<Io> states);

        /// <summary>
        /// Enables the items of the specified IOCard matching the specified set of IOs.
        /// </summary>
        /// <param name="hostedDevice">The IOCard whose items are to be enabled.</param>
        /// <param name="states">The set of IOs whose items will be enabled.</param>
        DeviceListRegistryTree[] TestSolution(AddinLoaderRegistryTree hostedDevice, IEnumerable<Io> states);
    }
}
