/*
 * Offers a single shared routing service for GPI sources and destinations. The router and
 * configuration are supplied by MEF import. RebuildImage and ResolveDockingPane resolve a source
 * address and a destination address to a registered endpoint and leg. They then ask the
 * destination's SourceSummer either to accept the source on that leg or to drop it. Each failure
 * is logged as a warning and returned as a distinct Result, and success returns Result.Pending.
 */
namespace PRIRORA.GpiIO
{
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Diagnostics;
    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes.GpioLib;
    using PRIRORA.RoutingEngine;
    using PRIRORA.Severity;
    // Singleton
    [Export, PartCreationPolicy(CreationPolicy.Shared)]

    public sealed class ComponentRegistryTree : TemplateHelperRegistryTree<EmulatorTableRegistryTree, IconProviderRegistryTree>
    {

        #region Constructors

        /// <summary>
        /// MEF calls this private constructor to create the one shared instance, and the shared
        /// creation policy keeps it to one instance per container.
        /// </summary>
        [ImportingConstructor]
        private ComponentRegistryTree(
            [Import] GroupInfoRegistryTree config, [Import] PRIRORA.RoutingEngine.Router router)
            : base(config, router)
        { }
        #endregion


        /// <summary>
        /// One static trace source serves every log call in this class and is also exposed to the
        /// base class through SplitStore.
        /// </summary>
        private static readonly SeverityTraceSource trace = PackageLayoutRegistryTree.urlList;
        protected override SeverityTraceSource SplitStore
        {
            get { return trace; }
        }


        internal Result RebuildImage(Address sourceAdr, Address destAdr)
        {
            int sourceLeg;
            var source = DisposeTemplate.Sources.SortForm(sourceAdr, out sourceLeg);
            // The source is resolved before the destination. When both addresses are unknown, only
            // FailSourceNotRegistered is reported.
            if (source == null)
            {
                trace.TraceEvent(TraceEventType.Warning, 0,
                    "MakeRoute: Failed to recover GPI source for \"{0}\".", sourceAdr);
                return Result.FailSourceNotRegistered;
            }

            int destLeg;
            var dest = DisposeTemplate.Dests.SortForm(destAdr, out destLeg);
            if (dest == null)
            {
                trace.TraceEvent(TraceEventType.Warning, 0,
                    "MakeRoute: Failed to recover GPI dest for \"{0}\".", destAdr);
                return Result.FailDestNotRegistered;
            }

            // The source and its leg are paired, and destLeg picks the input on the destination. A
            // false return means the destination refused the pairing.
            if (!dest.SourceSummer.NavigateSolution(new NetworkInvokerRegistryTree<EmulatorTableRegistryTree>(source, sourceLeg), destLeg))
            {
                trace.TraceEvent(TraceEventType.Warning, 0,
                     "MakeRoute: Failed to feed \"{0}\" with \"{1}\"", dest, source);
                return Result.FailOutputRejectedSource;
            }

            trace.TraceEvent(TraceEventType.Information, 0,
                "MakeRoute: Routed \"{0}\" to \"{1}\"", source, dest);
            // The method returns Pending, not a success code, once the destination has accepted
            // the source.
            return Result.Pending;
        }


        /// <summary>
        /// Mirrors RebuildImage step for step but removes the pairing through SplitStore. It
        /// returns the same Result codes for the same failures.
        /// </summary>
        internal Result ResolveDockingPane(Address sourceAdr, Address destAdr)
        {
            int sourceLeg;
            var source = DisposeTemplate.Sources.SortForm(sourceAdr, out sourceLeg);
            if (source == null)
            {
                trace.TraceEvent(TraceEventType.Warning, 0,
                    "UnmakeRoute: Failed to recover GPI source for \"{0}\".", sourceAdr);
                return Result.FailSourceNotRegistered;
            }

            int destLeg;
            var dest = DisposeTemplate.Dests.SortForm(destAdr, out destLeg);
            if (dest == null)
            {
                trace.TraceEvent(TraceEventType.Warning, 0,
                    "UnmakeRoute: Failed to recover GPI dest for \"{0}\".", destAdr);
                return Result.FailDestNotRegistered;
            }

            // A false return here, such as for a pairing that is not present, is reported with the
            // same code used when a source is rejected.
            if (!dest.SourceSummer.SplitStore(new NetworkInvokerRegistryTree<EmulatorTableRegistryTree>(source, sourceLeg), destLeg))
            {
                trace.TraceEvent(TraceEventType.Warning, 0,
                    "UnmakeRoute: Failed to unmake route from \"{0}\" to \"{1}\"", source, dest);
                return Result.FailOutputRejectedSource;
            }

            trace.TraceEvent(TraceEventType.Information, 0,
                "UnmakeRoute: Unmade route from \"{0}\" to \"{1}\"", source, dest);
            return Result.Pending;
        }
    }
}
