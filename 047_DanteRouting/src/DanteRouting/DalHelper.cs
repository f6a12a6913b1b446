/*
 * Connects an audio routing engine to Dante RX and TX channels, with several classes exported as
 * MEF parts. Routing requests in SolutionType turn addresses into Dante sources and dests through
 * the registries. NetworkSettings then either builds a subscription from the source's host device
 * name and channel name and sets it on the dest's RX channel, or sets an empty subscription to
 * clear it. LineInfo deregisters a device's sources and dests when the device loses its valid
 * channels. XmlFileDictionary and DialogSet answer the streaming engine's node and slot questions,
 * and the extension helpers report subscription state between sources and dests.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.IO;
using PRIRORA.DanteRouting.NetworkTracking;
using PRIRORA.SolraLor;
using PRIRORA.Severity;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.Routing;
using Subscription = SolteRen.Routing.Subscription;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.DanteRouting
{
    /// <summary>
    /// Extension helpers that read routes and Dante subscription state without changing them;
    /// reference arguments are asserted non-null before use.
    /// </summary>
    internal static class StreamConverter
    {
        /// <summary>
        /// True when the context's route table returns a route for exactly this source and
        /// destination pair, and false when GetRoute returns null.
        /// </summary>
        public static bool HideEmulator(this IRoutingContext routingContext, Address source, Address destination)
        {
            PriroraAssert.Assert(routingContext != null, "routingContext != null");
            return routingContext.Routes.GetRoute(source, destination) != null;
        }

        /// <summary>
        /// A dest counts as subscribed only if it has an RX channel and that channel names a
        /// subscription; a missing RX channel or an empty name both give false.
        /// </summary>
        public static bool PublishAssistant(this IDanteAudioDest dest)
        {
            PriroraAssert.Assert(dest != null, "dest != null");

            RxChannel rxChannel = dest.RxChannel;
            return rxChannel != null && !string.IsNullOrEmpty(rxChannel.SubscriptionName);
        }

        /// <summary>
        /// A new SubscribedDestsFinder is built for the source on each call and disposed after the
        /// single query, so nothing is cached between calls.
        /// </summary>
        public static bool DeleteStore(this IDanteAudioDest audioDest, IDanteAudioSource audioSource)
        {
            PriroraAssert.Assert(audioDest != null, "audioDest != null");
            PriroraAssert.Assert(audioSource != null, "audioSource != null");

            using (var subscribedDestsFinder = new SubscribedDestsFinder(audioSource))
            {
                return subscribedDestsFinder.DestIsSubscribedToSource(audioDest);
            }
        }

        /// <summary>
        /// Yields the registered dests that are subscribed to any of the given sources. Example:
        /// sources A, A, B; dests d1 subscribed to A, d2 to B, d3 with no subscription name. The
        /// working list is [d1, d2]. Distinct visits A once, finds d1 and removes it, leaving [d2].
        /// B then finds d2, so the result is d1, d2.
        /// </summary>
        public static IEnumerable<IDanteAudioDest> AttachDialog(
            this IEnumerable<IDanteAudioSource> sources,
            DanteIoRegistry danteIORegistry)
        {
            PriroraAssert.Assert(sources != null, "sources != null");
            PriroraAssert.Assert(danteIORegistry != null, "danteIORegistry != null");

            // Pre-filtering on a non-empty subscription name keeps unsubscribed dests out of every
            // per-source search.
            var subscribedIDanteAudioDests =
                danteIORegistry.Dests.AllRoutables.Where(dest => dest.PublishAssistant()).ToList();

            // With no subscribed dests the empty sequence is returned and sources is never
            // enumerated. Otherwise the result is lazy, so the matching and removal only run as
            // the caller enumerates it.
            return subscribedIDanteAudioDests.Count == 0
                ? Enumerable.Empty<IDanteAudioDest>()
                : sources.Distinct().SelectMany(source =>
                {
                    // DeployCommand returns an array, so removing matches from the working list
                    // below does not alter the collection being iterated.
                    var dests = subscribedIDanteAudioDests.DeployCommand(source);
                    foreach (var dest in dests)
                    {
                        // Removing a matched dest shrinks the list that later sources search, so a
                        // dest found once is not offered to another source.
                        subscribedIDanteAudioDests.Remove(dest);
                    }
                    return dests;
                });
        }

        /// <summary>
        /// Filters audioDests down to those the finder reports as subscribed to audioSource.
        /// </summary>
        public static IDanteAudioDest[] DeployCommand(
            this IEnumerable<IDanteAudioDest> audioDests,
            IDanteAudioSource audioSource)
        {
            PriroraAssert.Assert(audioDests != null, "dests != null");
            PriroraAssert.Assert(audioSource != null, "source != null");

            using (var subscribedDestsFinder = new SubscribedDestsFinder(audioSource))
            {
                // ToArray forces the whole search to finish before the finder is disposed and
                // before a caller edits the input list, as AttachDialog does.
                return subscribedDestsFinder.FindSubscribedDests(audioDests).ToArray();
            }
        }

        /// <summary>
        /// Returns whatever source a NetworkCollection built around this dest selects through
        /// audioSourceLookup; the collection is disposed when the call returns.
        /// </summary>
        public static IDanteAudioSource OpenIcon(
            this IDanteAudioDest dest,
            AudioSourceLookup audioSourceLookup,
            TraceSource trace)
        {
            PriroraAssert.Assert(dest != null, "dest != null");
            PriroraAssert.Assert(audioSourceLookup != null, "audioSourceLookup != null");
            PriroraAssert.Assert(trace != null, "trace != null");

            using (var networkCollection = new NetworkCollection(dest, trace))
            {
                return networkCollection.DeploySelectionAndPublishAssistant(audioSourceLookup);
            }
        }
    }

    /// <summary>
    /// A single shared bootstrap part whose base is parameterised with IDanteRoutingInitComponent,
    /// the contract LineInfo exports; it only records a construction trace.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (IServerBootstrapComponent))]
    internal sealed class QueueInvoker : InitComponentImporter<IDanteRoutingInitComponent>, IServerBootstrapComponent
    {
        /// <summary>
        /// MEF calls this private constructor, so the part is only obtained through composition.
        /// </summary>
        [ImportingConstructor]
        private QueueInvoker()
        {
            TraceConstruction();
        }

        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }
    }

    /// <summary>
    /// When a routing device stops having valid channels, removes that device's Dante sources and
    /// dests from the registries.
    /// </summary>
    [Export(typeof (IDanteRoutingInitComponent))]
    internal sealed class LineInfo : RoutingDevicesConfigComponent, IDanteRoutingInitComponent
    {
        private static readonly TraceSource trace = new SeverityTraceSource(
            "DanteRouting.RoutingDevicesChannelsInvalidationHandler");

        /// <summary>
        /// Singleton registry and lookups are captured once per instance and are shared with the
        /// rest of the Dante routing code.
        /// </summary>
        private readonly DanteIoRegistry danteIoRegistry = DanteIoRegistry.Instance;

        private readonly AudioSourceLookup audioSourceLookup = AudioSourceLookup.Instance;

        private readonly NodeFactory nodeFactory = NodeFactory.InsertBuilder;

        private LineInfo()
        {
        }

        /// <summary>
        /// One generic routine serves both directions: each channel is mapped to its routable,
        /// channels with no routable are skipped by WhereNotNull, and each remaining routable is
        /// deregistered and traced.
        /// </summary>
        private static void DeregisterChannels<TChannel, TRoutable>(Registry<TRoutable> registryOfRoutables, DeviceChannels<TChannel> danteRoutingDeviceChannels,
            Func<TChannel, TRoutable> lookupRoutable)
            where TChannel : SolteRen.Routing.Channel
            where TRoutable : class, IRoutable
        {
            PriroraAssert.Assert(registryOfRoutables != null, "registryOfRoutables != null");
            PriroraAssert.Assert(danteRoutingDeviceChannels != null, "danteRoutingDeviceChannels != null");
            PriroraAssert.Assert(lookupRoutable != null, "lookupRoutable != null");

            foreach (var routable in danteRoutingDeviceChannels.AllChannels.Select(lookupRoutable).WhereNotNull())
            {
                trace.TraceEvent(TraceEventType.Information, 0, "Deregistering {0}.", routable);

                registryOfRoutables.Deregister(routable);
            }
        }

        /// <summary>
        /// The base handler runs first on every change. Deregistration follows only when the device
        /// has no valid channels; a device that becomes valid is left to the base handling.
        /// </summary>
        protected override void HandleDeviceHasValidChannelsChanged(RoutingDevice routingDevice)
        {
            base.HandleDeviceHasValidChannelsChanged(routingDevice);

            if (routingDevice.HasValidChannels)
            {
                return;
            }

            DeregisterRoutableChannels(routingDevice);
        }

        private void DeregisterRoutableChannels(RoutingDevice routingDevice)
        {
            PriroraAssert.Assert(routingDevice != null, "routingDevice != null");

            trace.TraceEvent(TraceEventType.Information, 0,
                "Deregistering all routable channels associated with {0}.", routingDevice.DebugName);

            // Sources come from the device's TX channels and dests from its RX channels, each
            // through the matching lookup.
            DeregisterChannels(danteIoRegistry.Sources, routingDevice.DeviceTxChannels, LookupAudioSource);
            DeregisterChannels(danteIoRegistry.Dests, routingDevice.DeviceRxChannels, LookupAudioDest);
        }

        private IDanteAudioSource LookupAudioSource(TxChannel txChannel)
        {
            return audioSourceLookup.Lookup(txChannel);
        }

        private IDanteAudioDest LookupAudioDest(RxChannel rxChannel)
        {
            // Dests are looked up through the node factory rather than a registry; a null result
            // is skipped by DeregisterChannels.
            return nodeFactory.GenerateToolbar(rxChannel);
        }
    }

    /// <summary>
    /// Makes or clears a subscription on a dest's RX channel. SUCCESSFUL means SetSubscription
    /// accepted the request, which the trace reports as queued work.
    /// </summary>
    internal sealed class NetworkSettings
    {
        /// <summary>
        /// A subscription with null device and channel names; setting it on an RX channel is how
        /// AttachDialog clears a subscription.
        /// </summary>
        private static readonly Subscription EmptySubscription = new Subscription(null, null);
  
        public static readonly SeverityTraceSource Trace = DanteRoutingTraceSource.Trace;

        /// <summary>
        /// Returns ROUTING_ROUTER_INVALID_SOURCE_NAME when no subscription can be built from the
        /// source, ENG_UNSPECIFIED when the RX channel rejects the request, and SUCCESSFUL
        /// otherwise.
        /// </summary>
        public Result DeleteStore(IDanteAudioSource audioSource, IDanteAudioDest audioDest)
        {
            PriroraAssert.Assert(audioSource != null, "source != null");
            PriroraAssert.Assert(audioDest != null, "dest != null");

            var subscription = CreateSubscription(audioSource);

            if (subscription == null)
            {
                return Result.ROUTING_ROUTER_INVALID_SOURCE_NAME;
            }

            if (!audioDest.RxChannel.SetSubscription(new SolteRen.Routing.SubscriptionRequest(subscription)))
            {
                Trace.TraceEvent(TraceEventType.Error, 0,
                    "Failed to request make subscription from {0} to {1}", audioSource, audioDest);

                return Result.ENG_UNSPECIFIED;
            }

            Trace.TraceEvent(TraceEventType.Information, 0, "Queued work to make subscription from {0} to {1}",
                audioSource, audioDest);

            return Result.SUCCESSFUL;
        }

        /// <summary>
        /// Clears the dest's subscription by requesting EmptySubscription; a rejected request gives
        /// ENG_UNSPECIFIED.
        /// </summary>
        public Result AttachDialog(IDanteAudioDest audioDest)
        {
            PriroraAssert.Assert(audioDest != null);

            if (!audioDest.RxChannel.SetSubscription(new SolteRen.Routing.SubscriptionRequest(EmptySubscription)))
            {
                Trace.TraceEvent(TraceEventType.Error, 0,
                    "Failed to request clear subscription of {0}", audioDest);

                return Result.ENG_UNSPECIFIED;
            }

            Trace.TraceEvent(TraceEventType.Information, 0,
                "Queued work to clear subscription of {0}", audioDest);

            return Result.SUCCESSFUL;
        }

        /// <summary>
        /// Builds the subscription from the source's host device provisional name and TX channel
        /// name. Example: device name "Stage" with channel "01" gives Subscription("Stage", "01").
        /// A missing host device, an empty device name or an empty channel name each log and return
        /// null.
        /// </summary>
        private static Subscription CreateSubscription(IDanteAudioSource audioSource)
        {
            PriroraAssert.Assert(audioSource != null);

            var txChannel = audioSource.TxChannel;
            PriroraAssert.Assert(txChannel != null);

            var hostDevice = txChannel.HostDevice;

            if (hostDevice == null)
            {
                Trace.TraceEvent(TraceEventType.Error, 0,
                    "Failed to obtain host device for Dante TX channel.");

                return null;
            }

            string deviceName = hostDevice.Names.ProvisionalName;

            if (string.IsNullOrEmpty(deviceName))
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "Failed to obtain source device name.");

                return null;
            }

            string channelName = txChannel.Name;

            if (string.IsNullOrEmpty(channelName))
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "Failed to obtain name of channel in {0}.", deviceName);

                return null;
            }

            return new Subscription(deviceName, channelName);
        }
    }

    /// <summary>
    /// Picks the streaming node that should carry a signal by matching each node's through streams
    /// against the Dante source or dest.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (INominatesNodes))]
    internal sealed class XmlFileDictionary : INominatesNodes
    {
        private readonly BitmapOptions bitmapOptions;

        private readonly DanteIoRegistry danteIoRegistry = DanteIoRegistry.Instance;

        [ImportingConstructor]
        private XmlFileDictionary(BitmapOptions bitmapOptions)
        {
            this.bitmapOptions = bitmapOptions;
        }

        /// <summary>
        /// The source address is tried first. The destination is consulted only when the source is
        /// not a registered Dante source, and null is returned when neither address is registered.
        /// </summary>
        public DynamicStreamingNode NominateThroughNode(DynamicStreamingNode[] dynamicStreamingNodes,
            ISpecifiesStreamedSignal streamedSignalSpecifier)
        {
            var address = streamedSignalSpecifier.Source;
            var audioSource = danteIoRegistry.Sources.GetByAddress(address);

            if (audioSource != null)
            {
                return NominateBySource(dynamicStreamingNodes, audioSource);
            }

            var destination = streamedSignalSpecifier.Destination;
            var audioDest = danteIoRegistry.Dests.GetByAddress(destination);

            if (audioDest != null)
            {
                return NominateByDest(dynamicStreamingNodes, audioDest);
            }

            return null;
        }

        /// <summary>
        /// Earlier nodes win: the first node whose through streams bitmapOptions matches with the
        /// source is returned, or null if none match.
        /// </summary>
        private DynamicStreamingNode NominateBySource(IEnumerable<DynamicStreamingNode> nodes,
            IDanteAudioSource audioSource)
        {
            return nodes.FirstOrDefault(node => bitmapOptions.DeployCommand(node.ThroughStreams, audioSource) != null);
        }

        private DynamicStreamingNode NominateByDest(IEnumerable<DynamicStreamingNode> nodes,
            IDanteAudioDest audioDest)
        {
            return nodes.FirstOrDefault(node => bitmapOptions.DeployCommand(node.ThroughStreams, audioDest) != null);
        }
    }

    /// <summary>
    /// Allocates streaming resources for the Dante protocol. Origin streams for some signals get
    /// slot 0, and through streams are always refused.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (IAllocatesStreamingResources))]
    [Export]
    internal sealed class DialogSet : IAllocatesStreamingResources
    {
        private const short DefaultSlot = 0;

        private readonly DanteCommunicationsProtocol protocol;

        [ImportingConstructor]
        public DialogSet(DanteCommunicationsProtocol protocol)
        {
            this.protocol = protocol;
        }

        CommunicationsProtocol IAllocatesStreamingResources.Protocol
        {
            get { return protocol; }
        }

        bool IAllocatesStreamingResources.AllocateForOriginStream(
            StreamingResourceSpecification specification,
            Address address)
        {
            // Base and Basic origin streams are refused. Extended, Primary, Postprocessor and
            // IstreamingProtocol are accepted and get DefaultSlot written into the specification.
            switch (specification.Signal)
            {
                case Signals.Base:
                case Signals.Basic:
                    return false;
                case Signals.Extended:
                case Signals.Primary:
                case Signals.Postprocessor:
                case Signals.IstreamingProtocol:
                    specification.Slot = DefaultSlot;
                    return true;
                default:
                    // Any Signals value without a case here throws, so a new signal kind needs a
                    // case before it can be allocated.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Dante never allocates resources for through streams.
        /// </summary>
        bool IAllocatesStreamingResources.AllocateForThroughStream(StreamingResourceSpecification specification,
            IStreamsOut throughStream)
        {
            return false;
        }
    }

    /// <summary>
    /// Dante router over the registry singleton. The ResolveSymbol overloads make a route and the
    /// FormatVector overloads remove one. Address overloads resolve the source before the dest and
    /// return the matching INVALID name result on the first miss.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class SolutionType : SignalRouter<IDanteAudioSource, IDanteAudioDest>
    {
        [ImportingConstructor]
        private SolutionType(Router router)
            : base(DanteIoRegistry.Instance, router)
        {
        }

        protected override SeverityTraceSource Trace
        {
            get { return DanteRoutingTraceSource.Trace; }
        }

        /// <summary>
        /// If the source lookup fails, the dest address is never looked up.
        /// </summary>
        public Result ResolveSymbol(Address source, Address dest)
        {
            var audioSource = FindAudioSource(source);
            if (audioSource == null)
            {
                Result result = Result.ROUTING_ROUTER_INVALID_SOURCE_NAME;
                // The operation name is passed explicitly, replacing the caller member name
                // TraceFailure would otherwise receive.
                TraceFailure(source, result, "RouteSourceToDest");
                return result;
            }

            return ResolveSymbol(audioSource, dest);
        }

        public Result ResolveSymbol(Address source, IDanteAudioDest audioDest)
        {
            PriroraAssert.Assert(audioDest != null, "audioDest != null");
            var audioSource = FindAudioSource(source);
            if (audioSource == null)
            {
                Result result = Result.ROUTING_ROUTER_INVALID_SOURCE_NAME;
                TraceFailure(source, result, "RouteSourceToDest");
                return result;
            }

            return ResolveSymbol(audioSource, audioDest);
        }

        public Result ResolveSymbol(IDanteAudioSource audioSource, Address dest)
        {
            PriroraAssert.Assert(audioSource != null);
            IDanteAudioDest audioDest = FindAudioDest(dest);
            if (audioDest == null)
            {
                Result result = Result.ROUTING_ROUTER_INVALID_DEST_NAME;
                TraceFailure(dest, result, "RouteSourceToDest");
                return result;
            }

            return ResolveSymbol(audioSource, audioDest);
        }

        /// <summary>
        /// A new NetworkSettings is made per call; it holds no per-instance state.
        /// </summary>
        public Result ResolveSymbol(IDanteAudioSource audioSource, IDanteAudioDest dest)
        {
            var networkSettings = new NetworkSettings();
            return networkSettings.DeleteStore(audioSource, dest);
        }

        /// <summary>
        /// The source is looked up first, so a request where both addresses are bad reports only
        /// INVALID_SOURCE_NAME.
        /// </summary>
        public Result FormatVector(Address source, Address dest)
        {
            IDanteAudioSource audioSource = FindAudioSource(source);
            if (audioSource == null)
            {
                Result result = Result.ROUTING_ROUTER_INVALID_SOURCE_NAME;
                TraceFailure(source, result, "UnrouteSourceFromDest");
                return result;
            }

            IDanteAudioDest audioDest = FindAudioDest(dest);
            if (audioDest == null)
            {
                Result result2 = Result.ROUTING_ROUTER_INVALID_DEST_NAME;
                TraceFailure(dest, result2, "UnrouteSourceFromDest");
                return result2;
            }

            return FormatVector(audioSource, audioDest);
        }

        public Result FormatVector(Address source, IDanteAudioDest dest)
        {
            IDanteAudioSource audioSource = FindAudioSource(source);
            if (audioSource == null)
            {
                Result result = Result.ROUTING_ROUTER_INVALID_SOURCE_NAME;
                TraceFailure(source, result, "UnrouteSourceFromDest");
                return result;
            }

            return FormatVector(audioSource, dest);
        }

        public Result FormatVector(IDanteAudioSource audioSource, Address dest)
        {
            IDanteAudioDest audioDest = this.FindAudioDest(dest);
            if (audioDest == null)
            {
                Result result = Result.ROUTING_ROUTER_INVALID_DEST_NAME;
                this.TraceFailure(dest, result, "UnrouteSourceFromDest");
                return result;
            }

            return FormatVector(audioSource, audioDest);
        }

        /// <summary>
        /// Clears the dest only when it is subscribed to this source. Otherwise it returns
        /// SUCCESSFUL without touching the dest, so unrouting a pair that is not routed is not an
        /// error and leaves any subscription to another source in place.
        /// </summary>
        public Result FormatVector(IDanteAudioSource audioSource, IDanteAudioDest audioDest)
        {
            PriroraAssert.Assert(audioDest != null, "audioDest != null");

            if (!audioDest.DeleteStore(audioSource))
            {
                return Result.SUCCESSFUL;
            }

            var networkSettings = new NetworkSettings();
            return networkSettings.AttachDialog(audioDest);
        }

        /// <summary>
        /// The registry index is discarded. A miss is traced here and again by the caller's
        /// TraceFailure, so one failed lookup yields two warnings.
        /// </summary>
        private IDanteAudioSource FindAudioSource(Address address)
        {
            int index;
            var audioSource = Registries.Sources.GetByAddress(address, out index);
            if (audioSource == null)
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "Failed to recover a Dante audio source from '{0}'.",
                    address);
            }
            return audioSource;
        }

        private IDanteAudioDest FindAudioDest(Address address)
        {
            int index;
            var audioDest = Registries.Dests.GetByAddress(address, out index);

            if (audioDest == null)
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "Failed to recover a Dante audio dest from '{0}'.",
                    address);
            }

            return audioDest;
        }

        /// <summary>
        /// Writes "operation failed: result (address)", for example "UnrouteSourceFromDest failed:
        /// ROUTING_ROUTER_INVALID_DEST_NAME (addr)", as a warning.
        /// </summary>
        private void TraceFailure(Address address, Result result,
            [System.Runtime.CompilerServices.CallerMemberName] string operation = null)
        {
            Trace.TraceEvent(TraceEventType.Warning, 0, string.Format("{0} failed: {1} ({2})", operation, result, address));
        }
    }
}
