/*
 * Resolves Dante audio sources and destinations from addresses and checks how a destination's
 * receive-channel subscription relates to a source's transmit channel. The exported router class
 * looks up any side given as an Address in the registry. A failed lookup logs a warning and
 * returns a locate-failure Result; a successful one is passed to the overload that takes IO
 * objects. The SelectionSet extensions compare subscription device and channel names with a
 * source's host device and transmit channel. They use this to match dests to sources, to give each
 * subscribed dest to at most one source, and to resolve a dest's subscription back to its source.
 */
namespace PRIRORA.DanteRouting
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.DanteRouting;
    using PRIRORA.SolraLor;
    using PRIRORA.RoutingEngine;

    /// <summary>
    /// MEF shares one instance per container, and the bare Export also makes the class importable
    /// by its concrete type.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class TeltanexOptions : SignalRouter<IDanteAudioSource, IDanteAudioDest>
    {
        /// <summary>
        /// MEF calls this private constructor and supplies the registry and router, which go
        /// straight to the SignalRouter base.
        /// </summary>
        [ImportingConstructor]
        TeltanexOptions(DanteIORegistry ioRegistry, Router routeOrganiser)
            : base(ioRegistry, routeOrganiser)
        {
        }

        /// <summary>
        /// Supplies the trace source that the base class requires; FindSource and FindDest also log
        /// their warnings through it.
        /// </summary>
        protected override PRIRORA.Severity.SeverityTraceSource Trace => DanteRoutingTraceSource.Trace;

        /// <summary>
        /// Each Address overload resolves the side given as an Address and then passes the result
        /// on. A missing source gives OutputNotLocatable and a missing dest gives
        /// InputNotLocatable.
        /// </summary>
        public Result ViewConnection(Address sourceAddress, Address destAddress)
        {
            var sourceIO = FindSource(sourceAddress);
            if (sourceIO == null)
                return Result.OutputNotLocatable;
            return ViewConnection(sourceIO, destAddress);
        }

        public Result ViewConnection(Address sourceAddress, IDanteAudioDest destIO)
        {
            var sourceIO = FindSource(sourceAddress);
            if (sourceIO == null)
                return Result.OutputNotLocatable;
            return ViewConnection(sourceIO, destIO);
        }

        public Result ViewConnection(IDanteAudioSource sourceIO, Address destAddress)
        {
            var destIO = FindDest(destAddress);
            if (destIO == null)
                return Result.InputNotLocatable;
            return ViewConnection(sourceIO, destIO);
        }

        /// <summary>
        /// Delegates to a new OptionsEventArgs instance on each call, with no subscription check,
        /// unlike SearchStream.
        /// </summary>
        public Result ViewConnection(IDanteAudioSource sourceIO, IDanteAudioDest destIO)
        {
            return new OptionsEventArgs().SearchDevice(sourceIO, destIO);
        }

        /// <summary>
        /// The source is resolved before the dest. If both addresses are unknown, the result is
        /// OutputNotLocatable and only the source warning is logged, because the method returns
        /// early.
        /// </summary>
        public Result SearchStream(Address sourceAddress, Address destAddress)
        {
            var sourceIO = FindSource(sourceAddress);
            if (sourceIO == null)
                return Result.OutputNotLocatable;
            var destIO = FindDest(destAddress);
            if (destIO == null)
                return Result.InputNotLocatable;
            return SearchStream(sourceIO, destIO);
        }

        public Result SearchStream(Address sourceAddress, IDanteAudioDest destIO)
        {
            var sourceIO = FindSource(sourceAddress);
            if (sourceIO == null)
                return Result.OutputNotLocatable;
            return SearchStream(sourceIO, destIO);
        }

        public Result SearchStream(IDanteAudioSource sourceIO, Address destAddress)
        {
            var destIO = FindDest(destAddress);
            if (destIO == null)
                return Result.InputNotLocatable;
            return SearchStream(sourceIO, destIO);
        }

        /// <summary>
        /// Returns DestNotFromSource unless the dest's receive subscription names this source's
        /// host device and transmit channel; only then is the dest passed to
        /// OptionsEventArgs.AllocateTemplate.
        /// </summary>
        public Result SearchStream(IDanteAudioSource sourceIO, IDanteAudioDest destIO)
        {
            if (!destIO.SearchDevice(sourceIO))
                return Result.DestNotFromSource;
            return new OptionsEventArgs().AllocateTemplate(destIO);
        }

        /// <summary>
        /// Looks the address up in the source registry and discards the index output. A miss is
        /// logged as a warning and returned as null, which the callers map to a Result.
        /// </summary>
        IDanteAudioSource FindSource(Address address)
        {
            int _;
            var source = Registries.Sources.GetByAddress(address, out _);
            if (source == null)
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "Failed to recover a Dante audio source from '{0}'.", address);
            }
            return source;
        }

        /// <summary>
        /// Works like FindSource, but against the dest registry.
        /// </summary>
        IDanteAudioDest FindDest(Address address)
        {
            int _;
            var dest = Registries.Dests.GetByAddress(address, out _);
            if (dest == null)
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "Failed to recover a Dante audio dest from '{0}'.", address);
            }
            return dest;
        }
    }

    static class SelectionSet
    {
        /// <summary>
        /// Returns true when the routing context already holds a route between the two addresses;
        /// nothing is removed or changed.
        /// </summary>
        public static bool ClearCommand(this IRoutingContext routing, Address sourceAddress, Address destAddress)
        {
            var route = routing.Routes.GetRoute(sourceAddress, destAddress);
            return route != null;
        }

        /// <summary>
        /// A dest counts as subscribed only when it has a receive channel whose SubscriptionName is
        /// neither null nor empty.
        /// </summary>
        public static bool IncreaseProcess(this IDanteAudioDest dest)
        {
            var subscription = dest.RxChannel;
            return subscription != null && !string.IsNullOrEmpty(subscription.SubscriptionName);
        }

        /// <summary>
        /// Any missing link (source tx channel, its host device, or dest rx channel) gives false.
        /// Otherwise the subscription must name the source device by its ProvisionalName and the tx
        /// channel by its Name. For example, a dest subscribed to Mixer/Ch3 matches only a source
        /// whose device ProvisionalName is Mixer and whose tx channel is Ch3.
        /// </summary>
        public static bool SearchDevice(this IDanteAudioDest destIO, IDanteAudioSource sourceIO)
        {
            var sourceHostTxChannel = sourceIO.TxChannel;
            if (sourceHostTxChannel == null)
                return false;
            var sourceHostDevice = sourceHostTxChannel.HostDevice;
            if (sourceHostDevice == null)
                return false;
            var destHostRxChannel = destIO.RxChannel;
            if (destHostRxChannel == null)
                return false;
            return destHostRxChannel.SubscriptionDeviceName == sourceHostDevice.Names.ProvisionalName
                    && destHostRxChannel.SubscriptionChannelName == sourceHostTxChannel.Name;
        }

        /// <summary>
        /// Collects every subscribed dest into a pool. For each distinct source it takes the dests
        /// that CheckAction matches and removes them from the pool, so a dest goes to the first
        /// source in order that claims it. Example: sources [S1, S1, S2] with dests A and B
        /// subscribed to S1 yield A and B once, and S2 finds nothing left. SelectMany is lazy, so
        /// the matching and removal happen only as the result is enumerated.
        /// </summary>
        public static IEnumerable<IDanteAudioDest> AllocateTemplate(this IEnumerable<IDanteAudioSource> sourceIOs, DanteIORegistry routable)
        {
            var availableDests = routable.Dests.AllRoutables
                .Where(_ => _.IncreaseProcess()).ToList();
            if (availableDests.Count == 0)
                return Enumerable.Empty<IDanteAudioDest>();
            return sourceIOs
                .Distinct()
                .SelectMany(_ =>
                {
                    // ToArray captures the matches before removal. Removing from the list while
                    // the deferred Where was still reading it would throw
                    // InvalidOperationException.
                    var availableDestsForThisSource = availableDests.CheckAction(_).ToArray();
                    foreach (var availableDest in availableDestsForThisSource)
                        availableDests.Remove(availableDest);
                    return availableDestsForThisSource;
                });
        }

        public static IEnumerable<IDanteAudioDest> CheckAction(this IEnumerable<IDanteAudioDest> availableDests, IDanteAudioSource routable)
        {
            var hostTxChannel = routable.TxChannel;
            // A missing TxChannel yields no dests, as in SearchDevice.
            if (hostTxChannel == null)
                return Enumerable.Empty<IDanteAudioDest>();
            var device = hostTxChannel.HostDevice;
            if (device == null)
                return Enumerable.Empty<IDanteAudioDest>();
            // Matching here uses the device's Names.Name, while SearchDevice compares against
            // ProvisionalName.
            var deviceName = device.Names.Name;
            var channelLabels = hostTxChannel.Labels;
            var channelName = hostTxChannel.Name;

            var matcher = new SourceChannelMatcher
            {
                device = device,
                deviceName = deviceName,
                channelLabels = channelLabels,
                channelName = channelName,
            };
            // The returned Where is deferred, so Matches runs over the dests only as the caller
            // enumerates them.
            return availableDests.Where(matcher.Matches);
        }

        /// <summary>
        /// Resolves the source that a dest is subscribed to, and returns null after a trace event
        /// at any gap. dest.RxChannel is dereferenced unchecked, so it must be non-null.
        /// </summary>
        public static IDanteAudioSource DetachMethod(this IDanteAudioDest dest, TemplateOptions routableIos, TraceSource trace)
        {
            var destRxChannel = dest.RxChannel;
            var destDeviceName = destRxChannel.SubscriptionDeviceName;
            if (destDeviceName == null)
            {
                trace.TraceEvent(TraceEventType.Verbose, 0, "{0} no subscription device specified for dest {1}.",
                    "DanteRouting.GetSubscriptionSource: ",
                    dest);
                return null;
            }
            // A device name of '.' marks a loop-back subscription to the dest's own host device,
            // so that device's ProvisionalName replaces it before the lookup.
            if (destDeviceName == ".")
            {
                var localDestDevice = destRxChannel.HostDevice;
                if (localDestDevice == null)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "{0} host device of dest {1} is unavailable.",
                        "DanteRouting.GetSubscriptionSource: ",
                        dest);
                    return null;
                }
                destDeviceName = localDestDevice.Names.ProvisionalName;
                if (string.IsNullOrEmpty(destDeviceName))
                {
                    trace.TraceEvent(TraceEventType.Warning, 0, "{0} dest {1} is looped-back but the local device name is unavailable.",
                        "DanteRouting.GetSubscriptionSource: ",
                        dest);
                    return null;
                }
            }
            var destChannelName = destRxChannel.SubscriptionChannelName;
            if (destChannelName == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "{0} tx device is {1} but tx channel is unspecified for rx channel {2} subscription.",
                    "DanteRouting.GetSubscriptionSource: ",
                    destDeviceName, destRxChannel);
                return null;
            }
            // Looks the source up by device and channel name; a null result means no known source
            // has that pair.
            var sourceIO = routableIos.CheckAction(destDeviceName, destChannelName);
            if (sourceIO == null)
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "{0} no Dante audio source known for {1}.{2}.",
                    "DanteRouting.GetSubscriptionSource: ",
                    destDeviceName, destChannelName);
                return null;
            }
            return sourceIO;
        }

        /// <summary>
        /// Holds one source's tx channel details so that Matches can serve as a Where predicate.
        /// </summary>
        sealed class SourceChannelMatcher
        {
            internal PRIRORA.DanteDotNet.Routing.RoutingDevice device;
            internal string deviceName;
            internal Dictionary<int, string> channelLabels;
            internal string channelName;

            /// <summary>
            /// The channel is checked first: the subscription channel must equal the tx channel
            /// name or one of its label values, and with no labels a name mismatch fails. The
            /// device is checked next: the subscription device must equal deviceName, or be '.'
            /// with the dest's host device being this source's device. Example: tx channel Ch1
            /// labelled Vox on device D matches a dest subscribed to './Vox' whose host device is
            /// D.
            /// </summary>
            public bool Matches(IDanteAudioDest dest)
            {
                var destRxChannel = dest.RxChannel;
                // RxChannel is dereferenced unchecked; dests that come from AllocateTemplate
                // always have one, because the pool admits only dests with a receive channel.
                var destChannelName = destRxChannel.SubscriptionChannelName;
                if (!string.Equals(channelName, destChannelName))
                {
                    if (channelLabels.Count == 0)
                        return false;
                    if (!channelLabels.Values.Any(_ =>
                    {
                        return string.Equals(_, destChannelName);
                    }))
                        return false;
                }
                var destDeviceName = destRxChannel.SubscriptionDeviceName;
                if (string.Equals(deviceName, destDeviceName))
                    return true;
                if (destRxChannel.SubscriptionDeviceName == "." && destRxChannel.HostDevice == this.device)
                    return true;

                return false;
            }
        }
    }
} // namespace DanteRouting
