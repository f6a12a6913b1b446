/*
 * Builds Dante dual-domain reporting functions and two server bootstrap components. Each exported
 * function group uses DanteDirections to create one function for Input and one for Output. Every
 * function derives from DanteBandwidthUsageFunction, which subscribes to a usage reporter's
 * UsageChanged event. On each change the function rebuilds its display range if the maximum
 * bandwidth moved, then sends its value to displays only if that value differs from the last one
 * sent. Separately, one bootstrap component posts a status-bar warning when dual-domain routes are
 * dropped, and another imports the exported function groups.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.DualDomainRouting;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.UtilsLib.Composition;

namespace LiveAudioServer
{
    /// <summary>
    /// Function which reports network usage information broken out for each Dante direction, over the primary and secondary Dante domains.
    /// </summary>
    [Export(typeof(ResourceSerializerGroupAttribute))]
    internal sealed class DanteAllocatedUsageFunctions : ResourceSerializerGroupAttribute { [System.ComponentModel.Composition.ImportingConstructor]private DanteAllocatedUsageFunctions(AggregatedAllocatedResourcesUsageReporter reporter) { DanteDirections.ForEach(direction => new AllocatedUsageFunction(reporter, direction)); }
        /// <summary>
        /// The new instance is not stored by the group; the reporter's UsageChanged subscription,
        /// made in the base constructor, holds the reference to it.
        /// </summary>
        private sealed class AllocatedUsageFunction : DanteBandwidthUsageFunction { 
            /// <summary>
            /// Null until the first send, so the first UpdateValue call always reaches the
            /// displays.
            /// </summary>
            private uint? lastValue;
            public AllocatedUsageFunction(AggregatedAllocatedResourcesUsageReporter reporter, SignalFlows direction) : base("AllocatedUsage", direction, DisplayAs.Simple, reporter) {Initialise();}
            /// <summary>
            /// Skips the send when the channel count has not changed, so repeated UsageChanged
            /// events with equal counts cause no display traffic.
            /// </summary>
            protected override void UpdateValue() { uint channelsInUse = CurrentUsage.ChannelsInUse; if (lastValue == channelsInUse) return; SendToDisplays(new IntValueEventArgs((int)channelsInUse)); lastValue = channelsInUse; }
        }
    }
    /// <summary>
    /// Bootstrap component that reports on the status bar when dual-domain routes are being dropped.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class DualDomainRoutesDroppingReporter : ServerBootstrapComponent { [System.ComponentModel.Composition.ImportingConstructor]private DualDomainRoutesDroppingReporter(DualDomainRoutesDropper routesDropper) { routesDropper.DroppingRoutes += OnDroppingRoutes; }
        /// <summary>
        /// Builds the warning text, e.g. count 3 and cause "link down" give "Dropping 3 dual-domain
        /// routes: link down."; a null cause gives "Dropping 3 dual-domain routes."
        /// </summary>
        private static string FormatDroppingMessage(int routeCount, string cause) { StringBuilder n = new StringBuilder().Append("Dropping ").Append(routeCount).Append(" dual-domain routes"); if (cause != null) { n.Append(": ").Append(cause); } n.Append("."); return n.ToString(); }
        /// <summary>
        /// The long message duration keeps the warning on the status bar longer than a short status
        /// message.
        /// </summary>
        private void OnDroppingRoutes(object sender, DroppedRoutesEventArgs e) { PRIRORA.StatusBarLib.StatusBar.SendMessage(new WarningMsgEventArgs(FormatDroppingMessage(e.Routes.Count, e.DisplayFriendlyCauseDescription), MsgAssignerArgs.StatusMessageDuration.Long)); }
    }
    /// <summary>
    /// Bootstrap component that imports the dual-domain routing reporting functions.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class DualDomainReportingFunctionsImporter : InitComponentImporter<ResourceSerializerGroupAttribute>, IServerBootstrapComponent { [System.ComponentModel.Composition.ImportingConstructor]private DualDomainReportingFunctionsImporter() { TraceConstruction(); }

        #region Server Bootstrapping
        /// <summary>
        /// Called from the constructor so that the creation of this importer is traced.
        /// </summary>
        public void TraceConstruction() { this.TraceConstructionExtension(); }
        #endregion
    }
    /// <summary>
    /// Function which reports network usage information broken out for each Dante direction, over the primary and secondary Dante domains.
    /// </summary>
    [Export(typeof(ResourceSerializerGroupAttribute))]
    internal sealed class DanteProjectedHeadroomFunctions : ResourceSerializerGroupAttribute { [System.ComponentModel.Composition.ImportingConstructor]private DanteProjectedHeadroomFunctions(AggregatedProjectedResourcesUsageReporter reporter) { DanteDirections.ForEach(direction => new ProjectedHeadroomFunction(reporter, direction)); }
        private sealed class ProjectedHeadroomFunction : DanteBandwidthUsageFunction { 
            private uint? lastValue;
            /// <summary>
            /// Takes the interface type, so any dual-domain reporter can be passed, while the group
            /// passes the aggregated projected reporter.
            /// </summary>
            public ProjectedHeadroomFunction(IReportsDualDomainResourcesUsage reporter, SignalFlows direction) : base("ProjectedHeadroom", direction, DisplayAs.Simple, reporter) {Initialise();}
            /// <summary>
            /// The warning is posted only when headroom newly becomes 0, because of the early
            /// return, and only if some channels are in use, so an idle system with zero capacity
            /// stays quiet.
            /// </summary>
            protected override void UpdateValue() { BandwidthUsage usage = CurrentUsage; uint headroom = usage.Headroom; if (lastValue == headroom) return; SendToDisplays(new IntValueEventArgs((int)headroom)); lastValue = headroom; if (headroom == 0 && usage.ChannelsInUse != 0) PRIRORA.StatusBarLib.StatusBar.SendMessage(new WarningMsgEventArgs($"All Dante dual-domain {DirectionName} have now been used.", MsgAssignerArgs.StatusMessageDuration.Long)); }
        }
    }

    /// <summary>
    /// Function to report Dante domain bandwidth usage information.
    /// </summary>
    internal abstract class DanteBandwidthUsageFunction : OutputOnlyAssignerFunction { 
        private readonly SignalFlows direction;
        private readonly IReportsDualDomainResourcesUsage reporter;
        /// <summary>
        /// The maximum used for the last prepared range; null until CollatePrepareData has run.
        /// </summary>
        private int? preparedMaximumBandwidth;
        /// <summary>
        /// The subscription is made before the derived constructor calls Initialise, so each
        /// derived type must call Initialise itself to send its first value.
        /// </summary>
        protected DanteBandwidthUsageFunction(string name, SignalFlows direction, DisplayAs displayAs, IReportsDualDomainResourcesUsage reporter) : base(CreateFunctionId(name, direction), displayAs) { PriroraAssert.Assert(!String.IsNullOrEmpty(name)); PriroraAssert.Assert(direction != SignalFlows.Unspecified); PriroraAssert.Assert(reporter != null); this.direction = direction; this.reporter = reporter; reporter.UsageChanged += OnUsageChanged; }
        /// <summary>
        /// Combines direction and name into the id, e.g. Input and "AllocatedUsage" give
        /// "DualDomainRoutingReporting.DanteInput.AllocatedUsage".
        /// </summary>
        private static FunctionId CreateFunctionId(string name, SignalFlows direction) { PriroraAssert.Assert(!String.IsNullOrEmpty(name)); PriroraAssert.Assert(direction != SignalFlows.Unspecified); return new FunctionId($"DualDomainRoutingReporting.Dante{direction}.{name}", AssignerRegularity.Limited); }
        /// <summary>
        /// Sets output validity before the first UpdateValue, so the initial value is sent with
        /// validity already in place.
        /// </summary>
        protected void Initialise() { SetOutputValidity(OutputValidity.Span); UpdateValue(); }
        protected string DirectionName { get { return ProcessCollectionGroupAttribute.CloseActivator(direction); } }
        /// <summary>
        /// Reads the reporter's usage fresh on each access, so it has no cached copy that could go
        /// stale.
        /// </summary>
        protected BandwidthUsage CurrentUsage { get { return reporter.Usage.BandwidthUsageByDanteDirection[direction]; } }
        /// <summary>
        /// Re-prepares when no range has been prepared yet or when the maximum bandwidth has
        /// changed since the last preparation.
        /// </summary>
        private void RefreshPrepareDataIfChanged() { if (!preparedMaximumBandwidth.HasValue || preparedMaximumBandwidth.Value != CurrentUsage.MaximumBandwidth) PrepareAgainNoDisplay(); }
        /// <summary>
        /// Creates the prepare data on first use; the range 0 to the maximum bandwidth is set only
        /// if the data is IntPrepareEventArgs, and the prepared maximum is recorded for
        /// RefreshPrepareDataIfChanged.
        /// </summary>
        protected override void CollatePrepareData() { if (PrepareData == null) PrepareData = new IntPrepareEventArgs(); if (PrepareData is IntPrepareEventArgs m) { preparedMaximumBandwidth = (int)CurrentUsage.MaximumBandwidth; m.TravelMin = 0; m.TravelMax = preparedMaximumBandwidth.Value; } base.CollatePrepareData(); }
        /// <summary>
        /// Refreshes the range before updating the value, so a new value is never shown against an
        /// old maximum.
        /// </summary>
        private void OnUsageChanged(object sender, EventArgs e) { RefreshPrepareDataIfChanged(); UpdateValue(); }
        /// <summary>
        /// Each implementation decides what value to send and must skip unchanged values itself.
        /// </summary>
        protected abstract void UpdateValue();
    }
    /// <summary>
    /// Function which reports network usage information broken out for each Dante direction, over the primary and secondary Dante domains.
    /// </summary>
    [Export(typeof(ResourceSerializerGroupAttribute))]
    internal sealed class DanteProjectedUsageFunctions : ResourceSerializerGroupAttribute { [System.ComponentModel.Composition.ImportingConstructor]private DanteProjectedUsageFunctions(AggregatedProjectedResourcesUsageReporter reporter) { DanteDirections.ForEach(direction => new ProjectedUsageFunction(reporter, direction)); }
        private sealed class ProjectedUsageFunction : DanteBandwidthUsageFunction { 
            private uint? lastValue;
            public ProjectedUsageFunction(AggregatedProjectedResourcesUsageReporter reporter, SignalFlows direction) : base("ProjectedUsage", direction, DisplayAs.Simple, reporter) {Initialise();}
            /// <summary>
            /// Same change check as the allocated function, but fed by the projected reporter.
            /// </summary>
            protected override void UpdateValue() { uint channelsInUse = CurrentUsage.ChannelsInUse; if (lastValue == channelsInUse) return; SendToDisplays(new IntValueEventArgs((int)channelsInUse)); lastValue = channelsInUse; }
        }
    }

    /// <summary>
    /// The Dante directions for which the dual-domain reporting functions are created.
    /// </summary>
    internal static class DanteDirections
    {
        /// <summary>
        /// Lists Input then Output only; Unspecified is left out, which matches the assertions in
        /// DanteBandwidthUsageFunction.
        /// </summary>
        static readonly SignalFlows[] all =
        {
            SignalFlows.Input, SignalFlows.Output
        };

        /// <summary>
        /// Runs the action once per direction in array order, so each group creates exactly two
        /// functions.
        /// </summary>
        public static void ForEach(Action<SignalFlows> action)
        { foreach (SignalFlows direction in all) action(direction); }
    }
}
