#region Using Directives

using DspIO;
using PRIRORA.DspIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

#endregion

namespace DspIO
{
    /// <summary>
    /// Common method for querying registered I/O domain collections of components.
    /// </summary>
    internal abstract class PartitionSetDirectoryManager
    {
        /// <summary>
        /// The name of the argument used to specify an I/O Net domain.
        /// </summary>
        public const string captionID = "domainName";

        /// <summary>
        /// The value of the switch used to request query of source assignments.
        /// </summary>
        public const string firstAddress = "sources";

        /// <summary>
        /// The value of the switch used to request query of dest assignments.
        /// </summary>
        public const string rootLog = "dests";

        /// <summary>
        /// Holds the registry and the two factories built from it; all three are fixed for the
        /// object's lifetime.
        /// </summary>
        private readonly DspIoRegistry registry;
        private readonly MenuQueueDirectoryManager<PRIRORA.DspIO.IDspSource>.ResourceHelperDirectoryManager sourceFactory;
        private readonly MenuQueueDirectoryManager<PRIRORA.DspIO.IDspDest>.ResourceHelperDirectoryManager destFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="PartitionSetDirectoryManager" /> class.
        /// </summary>
        /// <param name="dspIoRegistry">The DSP I/O registry.</param>
        protected PartitionSetDirectoryManager(DspIoRegistry dspIoRegistry)
        {
            registry = dspIoRegistry;
            // The factories are built through the property, which already returns the field
            // assigned just above, so the field must be set first.
            sourceFactory = new MenuQueueDirectoryManager<PRIRORA.DspIO.IDspSource>.ResourceHelperDirectoryManager(DspIoRegistry.Sources);
            destFactory = new MenuQueueDirectoryManager<PRIRORA.DspIO.IDspDest>.ResourceHelperDirectoryManager(DspIoRegistry.Dests);
        }

        public DspIoRegistry DspIoRegistry
        {
            get { return registry; }
        }

        public DomainsManager ShowSymbol
        {
            get { return DspIoRegistry.DomainsManager; }
        }

        public MenuQueueDirectoryManager<PRIRORA.DspIO.IDspSource>.ResourceHelperDirectoryManager NamedSourceFactory
        {
            get { return sourceFactory; }
        }

        public MenuQueueDirectoryManager<PRIRORA.DspIO.IDspDest>.ResourceHelperDirectoryManager NamedDestFactory
        {
            get { return destFactory; }
        }

        /// <summary>
        /// Returns the distinct DSP sources registered in the component domains nested
        /// within the given address.
        /// </summary>
        public IEnumerable<MenuQueueDirectoryManager<PRIRORA.DspIO.IDspSource>> DeployMenu(Address address)
        {
            // A fully masked address is rejected; callers must check IsFullyMasked before
            // querying.
            PriroraAssert.Assert(!address.IsFullyMasked, "!address.IsFullyMasked");
            // Only component domains can hold a routable; the factory returns null for domains
            // with nothing registered, and Distinct drops repeats reached through several nested
            // domains.
            return ShowSymbol.GetNestedDomains(address, RoutingAssignerArgs.IoStyle.Origin)
                    .Where(e => e.Address.IsComponent)
                    .Select(NamedSourceFactory.ConnectToolbox)
                    .WhereNotNull()
                    .Distinct();
        }

        /// <summary>
        /// Returns the distinct DSP dests registered in the component domains nested
        /// within the given address.
        /// </summary>
        public IEnumerable<MenuQueueDirectoryManager<PRIRORA.DspIO.IDspDest>> PublishPartition(Address address)
        {
            PriroraAssert.Assert(!address.IsFullyMasked, "!address.IsFullyMasked");
            // Same filtering as for sources, but over the dest side of the domain tree.
            return ShowSymbol.GetNestedDomains(address, RoutingAssignerArgs.IoStyle.Dest)
                    .Where(e => e.Address.IsComponent)
                    .Select(NamedDestFactory.ConnectToolbox)
                    .WhereNotNull()
                    .Distinct();
        }
    }
}
