/*
 * Sets up Dante audio channels for either virtual tie lines or dual-domain routing, and controls
 * which dual-domain routes get made. DanteHostDomainConfigurator walks the audio sub-host's slots
 * and channels and sets or clears one layer bit (Layers.Monitored) through
 * DomainRoutingLayersExtensions. It then works out the slots' connected states from that bit. Two
 * MEF-exported IInhibitsRouting parts block routes: one when dual-domain bandwidth headroom is
 * used up, the other when an endpoint's resource is not allocated for VTL.
 * HostTdmSampleRateChangeHandler drops every reported dual-domain route before a TDM sample rate
 * change, and HostThroughStreamPair builds forward and reverse video through streams from two
 * terminals.
 */
#region

using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;

using PRIRORA.DualDomainRouting;
using PRIRORA.DualDomainRouting.RouteInhibition;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MsgAssignerArgs;
using PRIRORA.StatusBarLib;

using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;
using SubHostId = PRIRORA.TempestDante.IODevice.SubHostId;

#endregion



namespace DualDomainRouting
{
    #region DanteHostDomainConfigurator
    internal sealed class DanteHostDomainConfigurator : DisposableObject
    {
        private readonly SubHost danteAudioSubHost;

        /// <summary>
        /// Taken once in the constructor and never refreshed, so slots added to the sub-host later
        /// are not configured; Cast&lt;Slot&gt; throws InvalidCastException if any sub-domain is
        /// not a Slot.
        /// </summary>
        private readonly Slot[] slots;

        public DanteHostDomainConfigurator(Host danteDeviceHostDomain)
        {
            PriroraAssert.Assert(danteDeviceHostDomain != null);
            danteAudioSubHost = FindDanteAudioSubHost(danteDeviceHostDomain);
            if (danteAudioSubHost == null)
            {
                // Two cases reach this throw: no sub-domain has the audio name, or the matching
                // sub-domain is not a SubHost, because FindDanteAudioSubHost returns null for
                // both.
                throw new ArgumentException(
                    "Provided host has no Dante audio sub-host", "danteDeviceHostDomain");
            }

            slots = danteAudioSubHost.SubDomains.Cast<Slot>().ToArray();
        }

        private static readonly string AudioSubHostName = SubHostId.Audio.ToString();

        private static SubHost FindDanteAudioSubHost(Host danteDeviceHostDomain)
        {
            PriroraAssert.Assert(danteDeviceHostDomain != null);
            // Takes the first sub-domain whose Name equals the audio sub-host name (ordinal
            // comparison). The 'as' cast turns a match of the wrong type into null.
            return danteDeviceHostDomain.SubDomains.FirstOrDefault(domain => string.Equals(domain.Name, AudioSubHostName)) as SubHost;
        }

        /// <summary>
        /// The order matters. VTL marking sets the Monitored bit and dual-domain marking clears it,
        /// so a channel selected by both configurations ends up as dual-domain. Connected states
        /// are computed last because they read that bit.
        /// </summary>
        public void Configure(ISpecifiesDualDomainDevice device)
        {
            PriroraAssert.Assert(device != null);
            MarkVirtualTieLinesChannels(device);
            MarkDualDomainRoutingChannels(device);
            UpdateConnectedStates();
        }

        /// <summary>
        /// Applies only the VTL pass, using the all-zero empty configuration for both directions.
        /// No bit is cleared and connected states are not recomputed here.
        /// </summary>
        public void ConfigureDefaults()
        {
            MarkVirtualTieLinesChannels(
                EmptyDualDomainChannelsConfiguration.Instance, RoutingAssignerArgs.IoStyle.Source);
            MarkVirtualTieLinesChannels(
                EmptyDualDomainChannelsConfiguration.Instance, RoutingAssignerArgs.IoStyle.Destination);
        }

        /// <summary>
        /// The device's input configuration is applied to Destination-style channels and its output
        /// configuration to Source-style channels; MarkDualDomainRoutingChannels uses the same
        /// mapping.
        /// </summary>
        private void MarkVirtualTieLinesChannels(ISpecifiesDualDomainDevice device)
        {
            PriroraAssert.Assert(device != null);
            MarkVirtualTieLinesChannels(
                device.DualDomainChannelsInputConfiguration, RoutingAssignerArgs.IoStyle.Destination);
            MarkVirtualTieLinesChannels(device.DualDomainChannelsOutputConfiguration, RoutingAssignerArgs.IoStyle.Source);
        }

        private void MarkDualDomainRoutingChannels(ISpecifiesDualDomainDevice device)
        {
            PriroraAssert.Assert(device != null);
            MarkDualDomainRoutingChannels(
                device.DualDomainChannelsInputConfiguration, RoutingAssignerArgs.IoStyle.Destination);
            MarkDualDomainRoutingChannels(
                device.DualDomainChannelsOutputConfiguration, RoutingAssignerArgs.IoStyle.Source);
        }

        private void MarkVirtualTieLinesChannels(
            ISpecifiesDualDomainChannelsConfiguration configuration, RoutingAssignerArgs.IoStyle style)
        {
            // Selection runs separately inside each slot over that slot's channels of the given
            // style, in ascending Index order, so any offset or count in the configuration applies
            // per slot. Cast<Io> throws if a slot holds a non-Io sub-domain.
            foreach (Io channel in slots.SelectMany(
                slot => slot.SubDomains
                    .Cast<Io>()
                    .Where(io => io.IOStyle == style)
                        .OrderBy(io => io.Index)
                        .SelectVirtualTieLinesChannels(configuration)))
            {
                // Both the channel and every entity under it get the bit, so VTL checks agree at
                // either level.
                channel.MarkAsVirtualTieLines();
                foreach (Domain entity in channel.SubDomains)
                {
                    entity.MarkAsVirtualTieLines();
                }
            }
        }

        private void MarkDualDomainRoutingChannels(
            ISpecifiesDualDomainChannelsConfiguration configuration, RoutingAssignerArgs.IoStyle style)
        {
            // Unlike the VTL counterpart, this overload asserts its configuration is not null.
            PriroraAssert.Assert(configuration != null);
            foreach (Io channel in slots.SelectMany(
                slot => slot.SubDomains
                    .Cast<Io>()
                        .Where(io => io.IOStyle == style)
                            .OrderBy(io => io.Index)
                            .SelectDualDomainRoutingChannels(configuration)))
            {
                channel.MarkAsDualDomainRouting();
                foreach (Domain entity in channel.SubDomains)
                {
                    entity.MarkAsDualDomainRouting();
                }
            }
        }

        /// <summary>
        /// A slot is connected when any of its direct channels has the Monitored bit; entities
        /// below the channels are not inspected. The sub-host is connected when any slot is.
        /// Example: one VTL channel among eight in one slot marks that slot and the sub-host
        /// connected.
        /// </summary>
        private void UpdateConnectedStates()
        {
            foreach (Slot slot in slots)
            {
                slot.IsConnected = slot.SubDomains.Any(domain => domain.IsVirtualTieLines());
            }

            danteAudioSubHost.IsConnected = slots.Any(slot => slot.IsConnected);
        }
    }
    #endregion

    #region EmptyDualDomainChannelsConfiguration
    /// <summary>
    /// Null-object configuration: both fields are never assigned, so ChannelCount and
    /// StartingChannelOffset always read 0.
    /// </summary>
    internal class EmptyDualDomainChannelsConfiguration : ISpecifiesDualDomainChannelsConfiguration
    {
        private readonly ushort channelCount;

        private readonly ushort startingChannelOffset;

        public EmptyDualDomainChannelsConfiguration() { }

        /// <summary>
        /// Lazy&lt;T&gt; with its default constructor builds the instance on first access in
        /// thread-safe mode. The public constructor still allows other instances.
        /// </summary>
        private static readonly Lazy<EmptyDualDomainChannelsConfiguration> instance =
            new Lazy<EmptyDualDomainChannelsConfiguration>();

        public static EmptyDualDomainChannelsConfiguration Instance
        {
            get { return instance.Value; }
        }

        public ushort ChannelCount
        {
            get { return channelCount; }
        }

        public ushort StartingChannelOffset
        {
            get { return startingChannelOffset; }
        }
    }
    #endregion

    #region DomainRoutingLayersExtensions
    /// <summary>
    /// One bit encodes both modes: Monitored set means virtual tie lines, clear means dual-domain
    /// routing. Every domain is therefore exactly one of the two, and a domain never marked counts
    /// as dual-domain.
    /// </summary>
    internal static class DomainRoutingLayersExtensions
    {
        public static void MarkAsVirtualTieLines(this Domain domain)
        {
            PriroraAssert.Assert(domain != null, "domain != null");
            // The |= and &= ~ forms change only the Monitored bit and keep the other layer bits.
            domain.Layers |= Layers.Monitored;
        }

        public static void MarkAsDualDomainRouting(this Domain domain)
        {
            PriroraAssert.Assert(domain != null, "domain != null");
            domain.Layers &= ~Layers.Monitored;
        }

        public static bool IsVirtualTieLines(this Domain domain)
        {
            PriroraAssert.Assert(domain != null, "domain != null");
            return domain.Layers.HasBitFlag(Layers.Monitored);
        }

        public static bool IsDualDomainRouting(this Domain domain)
        {
            PriroraAssert.Assert(domain != null, "domain != null");
            return !domain.Layers.HasBitFlag(Layers.Monitored);
        }

        /// <summary>
        /// Yields Item1 and then Item2. Because this is an iterator, the null assertion runs only
        /// when enumeration starts, not at the call.
        /// </summary>
        public static IEnumerable<T> Enumerate<T>(
            this Tuple<T, T> tuple)
        {
            PriroraAssert.Assert(tuple != null, "tuple != null");
            yield return tuple.Item1;
            yield return tuple.Item2;
        }
    }
    #endregion

    #region DualDomainBandwidthInhibitor
    /// <summary>
    /// Shared creation gives one instance per container, so the results list and last flow carry
    /// over between routes from HandlePrepare to HandleCleanup.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IInhibitsRouting))]
    internal sealed class DualDomainBandwidthInhibitor : IInhibitsRouting
    {
        private readonly AggregatedDualDomainRoutesReporter routesReporter;

        private readonly IReportsDualDomainResourcesUsage resourcesUsageReporter;

        private readonly HostID localHostId;

        /// <summary>
        /// Records the flow of the latest route that got past the early exits. The cleanup message
        /// names only this direction, even when routes in both directions were checked.
        /// </summary>
        private SignalFlows lastSignalFlow;

        /// <summary>
        /// Holds one entry per local dual-domain route with a non-None flow: true if that route was
        /// blocked.
        /// </summary>
        private readonly List<bool> inhibitionResults = new List<bool>();

        [ImportingConstructor]
        private DualDomainBandwidthInhibitor(
            AggregatedDualDomainRoutesReporter routesReporter,
            AggregatedProjectedResourcesUsageReporter resourcesUsageReporter)
        {
            this.routesReporter = routesReporter;
            this.resourcesUsageReporter = resourcesUsageReporter;
            // Read once at construction, so the local host id is fixed for the life of this shared
            // part.
            localHostId = Singleton<LocalHostProviderManager>.Instance
                .LocalHostProvider.LocalHost.Address.HostID;
        }

        public void HandlePrepare()
        {
            inhibitionResults.Clear();
        }

        /// <summary>
        /// Routes from other clients, routes that are not dual-domain, and routes with no flow
        /// relative to this host return false without being recorded. A source that is already
        /// routed records false, so it is never blocked for bandwidth.
        /// </summary>
        public bool IsRouteInhibited(Route route)
        {
            if (!route.ClientID.Equals(localHostId))
            {
                return false;
            }

            if (!route.IsDualDomain(localHostId))
            {
                return false;
            }

            ResourcesUsage usage = resourcesUsageReporter.Usage;
            SignalFlows flow = route.GetSignalFlowWithRespectToHost(localHostId);
            if (flow == SignalFlows.None)
            {
                return false;
            }

            lastSignalFlow = flow;
            if (routesReporter.SourceIsAlreadyRouted(route.Source.Address))
            {
                inhibitionResults.Add(false);
                return false;
            }

            BandwidthUsage bandwidth = usage.BandwidthUsageByDanteDirection[flow];
            // Blocked only when headroom is exactly zero. For example, headroom 1 lets the route
            // through and records false.
            bool inhibited = bandwidth.Headroom == 0;
            inhibitionResults.Add(inhibited);
            return inhibited;
        }

        /// <summary>
        /// Sends one long-lasting warning for each blocked route, naming source and destination in
        /// the reduced status-bar format.
        /// </summary>
        public void HandleInhibitedRoute(Route route)
        {
            string sourceCaption = StatusBarFormatter.Format(
                route.Source.Address.ToDecoratedString(DecoratedStringFlags.UseLiteralAudioOnly), ReduceOptions());
            string destinationCaption = StatusBarFormatter.Format(
                route.Destination.Address.ToDecoratedString(DecoratedStringFlags.UseLiteralAudioOnly), ReduceOptions());
            StatusBar.SendMessage(new WarningMsgEventArgs(
                "Route not made: " + sourceCaption + " to " + destinationCaption + ".",
                    StatusMessageDuration.Long));
        }

        /// <summary>
        /// Summarises the recorded results. An empty list, or one with no true entry, sends
        /// nothing. All true sends "No routes". A mix such as [false, true] sends "Some routes".
        /// The list is not cleared here; HandlePrepare clears it.
        /// </summary>
        public void HandleCleanup()
        {
            if (!inhibitionResults.Any())
            {
                return;
            }

            if (inhibitionResults.All(inhibited => !inhibited))
            {
                return;
            }

            if (inhibitionResults.All(inhibited => inhibited))
            {
                StatusBar.SendMessage(new WarningMsgEventArgs(
                    "No routes have been made: Insufficient Dante dual-domain "
                        + lastSignalFlow.DirectionAsString() + ".", StatusMessageDuration.Medium));
                return;
            }

            StatusBar.SendMessage(new WarningMsgEventArgs(
                "Some routes have not been made: Insufficient Dante dual-domain "
                    + lastSignalFlow.DirectionAsString() + ".", StatusMessageDuration.Medium));
        }

        private static StatusBarFormatFlags ReduceOptions()
        {
            return StatusBarFormatFlags.SpaceSeparated | StatusBarFormatFlags.AbbreviateCompensated
                | StatusBarFormatFlags.RemoveMonoLabel;
        }
    }
    #endregion

    #region HostTdmSampleRateChangeHandler
    /// <summary>
    /// Subscribes to SampleRateChanging in its constructor and never unsubscribes, so it handles
    /// every change for as long as the container keeps it.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class HostTdmSampleRateChangeHandler
        : ServerBootstrapComponent
    {
        private readonly Router router;

        private readonly AggregatedDualDomainRoutesReporter routesReporter;

        [ImportingConstructor]
        private HostTdmSampleRateChangeHandler(
            ISpecifiesLocalHostEnvironment environment, Router router,
            AggregatedDualDomainRoutesReporter routesReporter)
        {
            this.routesReporter = routesReporter;
            this.router = router;
            environment.SampleRateStatus.SampleRateChanging
                += OnSampleRateChanging;
        }

        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource(
            "DualDomainRouting.HostTdmSampleRateChangeHandler", SourceLevels.Information);

        /// <summary>
        /// Does nothing when there was no previous rate or no dual-domain routes are reported.
        /// Otherwise the whole set is dropped in one DropRoutes call, traced before and after.
        /// </summary>
        private void HandleTdmSampleRateChanging(Nullable<SampleRate> oldSampleRate, SampleRate newSampleRate)
        {
            if (!oldSampleRate.HasValue)
            {
                return;
            }

            HashSet<Route> routes = routesReporter.Routes;
            int routeCount = routes.Count;
            if (routeCount == 0)
            {
                return;
            }

            Tracer.TraceInformation(string.Format(
                "Starting to drop {0} dual-domain route(s) in advance of TDM sample rate changing from {1} to {2}.",
                    routeCount, oldSampleRate, newSampleRate));
            router.RoutingServer.DropRoutes(
                routes, "HandleTdmSampleRateChanging");
            Tracer.TraceInformation(string.Format(
                "Finished dropping dual-domain route(s) in advance of TDM sample rate changing from {0} to {1}.", oldSampleRate,
                    newSampleRate));
        }

        private void OnSampleRateChanging(object sender, SampleRateEventArgs arguments)
        {
            // Takes the sender's current SampleRate as the old value and the event argument as the
            // new one. The cast throws InvalidCastException if the sender is not a
            // SampleRateStatus.
            HandleTdmSampleRateChanging(((SampleRateStatus)sender).SampleRate, arguments.SampleRate);
        }
    }
    #endregion

    #region HostThroughStreamPair
    /// <summary>
    /// The forward stream runs first to second terminal and the reverse stream second to first,
    /// both as Video on the stored host. After Dispose both terminals are null, so streams created
    /// afterwards would carry null terminals.
    /// </summary>
    internal sealed class HostThroughStreamPair : DisposableObject
    {
        private readonly HostID hostId;

        private TerminalSpecifier firstTerminal;

        private TerminalSpecifier secondTerminal;

        public HostThroughStreamPair(
            HostID hostId, TerminalSpecifier firstTerminal, TerminalSpecifier secondTerminal)
        {
            this.hostId = hostId;
            this.firstTerminal = firstTerminal;
            this.secondTerminal = secondTerminal;
        }

        public ThroughStream CreateForwardStream()
        {
            return new ThroughStream(hostId, Signals.Video, firstTerminal, secondTerminal);
        }

        public ThroughStream CreateReverseStream()
        {
            return new ThroughStream(
                hostId, Signals.Video, secondTerminal, firstTerminal);
        }

        /// <summary>
        /// The finally block makes the base Dispose run even if clearing the terminals throws.
        /// </summary>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    firstTerminal = null;
                    secondTerminal = null;
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }
    }
    #endregion

    #region VirtualTieLinesAllocationInhibitor
    /// <summary>
    /// Stateless, so prepare and cleanup are empty. A route is blocked when DetachDirectory returns
    /// true for either endpoint; the destination is not checked once the source returns true.
    /// </summary>
    [Export(typeof(IInhibitsRouting))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class VirtualTieLinesAllocationInhibitor : IInhibitsRouting
    {
        private VirtualTieLinesAllocationInhibitor() { }

        public void HandlePrepare()
        {
        }

        public bool IsRouteInhibited(Route route)
        {
            Address sourceAddress = route.Source.Address;
            Address destinationAddress = route.Destination.Address;
            if (DualDomainAllocationChecker.DetachDirectory(sourceAddress) ||
                DualDomainAllocationChecker.DetachDirectory(destinationAddress))
            {
                return true;
            }

            return false;
        }

        public void HandleInhibitedRoute(Route route)
        {
            string sourceCaption = StatusBarFormatter.Format(
                route.Source.Address.ToDecoratedString(DecoratedStringFlags.UseLiteralAudioOnly), ReduceOptions());
            string destinationCaption = StatusBarFormatter.Format(
                route.Destination.Address.ToDecoratedString(DecoratedStringFlags.UseLiteralAudioOnly), ReduceOptions());
            // Uses Medium duration, while the bandwidth inhibitor's per-route warning uses Long.
            StatusBar.SendMessage(new WarningMsgEventArgs(
                "VTL route not made because the resource is not allocated for VTL: " + sourceCaption + " to "
                    + destinationCaption + ".", StatusMessageDuration.Medium));
        }

        public void HandleCleanup()
        {
        }

        /// <summary>
        /// Same flags as the bandwidth inhibitor's ReduceOptions, so captions in both warnings look
        /// the same.
        /// </summary>
        private static StatusBarFormatFlags ReduceOptions()
        {
            return StatusBarFormatFlags.SpaceSeparated | StatusBarFormatFlags.AbbreviateCompensated
                | StatusBarFormatFlags.RemoveMonoLabel;
        }
    }
    #endregion
}
