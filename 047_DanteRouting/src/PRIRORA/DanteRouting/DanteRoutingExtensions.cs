using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SolteRen.Browsing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting.IO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting
{
    /// <summary>
    /// Extension methods to <c>PRIRORA.TempestDante</c> and <c>PRIRORA.RoutingEngine</c> facilitating Dante IP Audio integration into Tempest.
    /// </summary>
    public static class DanteRoutingExtensions
    {
        /// <summary>
        /// Determines if <paramref name="sourceAddress" /> and <paramref name="destAddress" /> are routed to each other
        /// by scanning the specified <paramref name="routeDatabase" />.
        /// </summary>
        public static bool AreRoutedToEachOther(
            this RouteDatabase routeDatabase, Address sourceAddress, Address destAddress)
        {
            // Only the route lookup matters here; a route stored only in the opposite direction
            // does not count, since the arguments are passed in source-then-dest order.
            PriroraAssert.Assert(routeDatabase != null, "AreRoutedToEachOther: routeDatabase is null");

            return (routeDatabase.GetRoute(sourceAddress, destAddress) != null);
        }

        /// <summary>
        /// Determines if <paramref name="dest" /> is subscribed to any source.
        /// </summary>
        public static bool IsSubscribed(this IDanteAudioDest dest)
        {
            PriroraAssert.Assert(dest != null, "dest is null");

            var rxChannel = dest.RxChannel;

            // A channel that exists but has a null or empty subscription name counts as
            // unsubscribed, the same as having no RX channel.
            return ((rxChannel != null) && !String.IsNullOrEmpty(rxChannel.SubscriptionName));
        }

        /// <summary>
        /// Determines if <paramref name="audioDest" /> is subscribed to <paramref name="danteAudioSource" />.
        /// </summary>
        public static bool IsSubscribedToSource(this IDanteAudioDest audioDest, IDanteAudioSource danteAudioSource)
        {
            PriroraAssert.Assert(audioDest != null, "audioDest is null");
            PriroraAssert.Assert(danteAudioSource != null, "danteAudioSource is null");

            // Unlike IsSubscribed, this does not check RxChannel for null, so callers must only
            // pass dests that have an RX channel.
            return audioDest.RxChannel.IsSubscribedTo(danteAudioSource.TxChannel);
        }

        /// <summary>
        /// Determines if <paramref name="audioDest" /> is subscribed to <paramref name="rensavia67AudioSource" />.
        /// </summary>
        public static bool IsSubscribedToSource(this IDanteAudioDest audioDest, Rensavia67AudioSource rensavia67AudioSource)
        {
            PriroraAssert.Assert(audioDest != null, "audioDest is null");
            PriroraAssert.Assert(rensavia67AudioSource != null, "rensavia67AudioSource is null");

            // The slot is cast to int for the channel API; an RENSAVIA67 subscription is matched by SDP
            // GUID and slot together.
            return audioDest.RxChannel.IsSubscribedTo(rensavia67AudioSource.SdpGuid, (int) rensavia67AudioSource.Slot);
        }

        /// <summary>
        /// For each unique source in <paramref name="sources" />, searches for all dests subscribed to that source and
        /// enumerates the results.
        /// </summary>
        public static IEnumerable<IDanteAudioDest> GetSubscribedDests(
            this IEnumerable<IDanteAudioSource> sources, DanteIoRegistry danteIORegistry)
        {
            PriroraAssert.Assert(sources != null, "sources is null");
            PriroraAssert.Assert(danteIORegistry != null, "danteIORegistry is null");

            // Materialised once into a list so each dest can be removed after it is claimed, and
            // no dest is yielded for two sources.
            var yetUncommittedDests = danteIORegistry.Dests.AllRoutables.Where(dest => dest.IsSubscribed()).ToList();

            // With no subscribed dests the sources are never enumerated at all.
            if (yetUncommittedDests.Count == 0)
            {
                return Enumerable.Empty<IDanteAudioDest>();
            }

            // The result is lazy: the shared list shrinks as the sequence is enumerated, so
            // enumerating it a second time yields only dests not already taken.
            return sources.Distinct().SelectMany(TakeDestsSubscribedTo);

            IEnumerable<IDanteAudioDest> TakeDestsSubscribedTo(IDanteAudioSource source)
            {
                // ToArray is needed before removal; removing while the Where query still reads the
                // list would throw.
                var subscribedDests = yetUncommittedDests
                    .Where(dest => dest.IsSubscribedToSource(source))
                    .ToArray();

                foreach (var routable in subscribedDests)
                {
                    yetUncommittedDests.Remove(routable);
                }

                return subscribedDests;
            }
        }

        /// <summary>
        /// Gets the source the specified <paramref name="audioDest" /> is subscribed to, if appropriate. Looks this up
        /// in a registry in the constituent modules. Return <c>null</c> if <paramref name="audioDest" /> does not
        /// have an RX channel, if its subscription isn't specified, or if the source it is subscribed to doesn't
        /// appear to be a Dante Audio Source.
        /// </summary>
        public static IDanteAudioSource GetSubscriptionDanteAudioSource(
            this IDanteAudioDest audioDest, TraceSource traceSource)
        {
            // audioDest itself is not asserted; a null dest throws on RxChannel.
            PriroraAssert.Assert(traceSource != null, "trace is null");

            var rxChannel = audioDest.RxChannel;

            if (rxChannel == null)
            {
                traceSource.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "{0} dest {1} has no RX channel.",
                    "GetSubscriptionDanteAudioSource:",
                    audioDest);

                return null;
            }

            string txDevice;
            string txChannel;

            rxChannel.GetSubscriptionData(out txDevice, out txChannel);

            // A missing device means simply not subscribed, so it is traced as Verbose; a device
            // without a channel is inconsistent and traced as Error.
            if (String.IsNullOrEmpty(txDevice))
            {
                traceSource.TraceEvent(
                    TraceEventType.Verbose,
                    0,
                    "{0} no subscription device specified for dest {1}.",
                    "GetSubscriptionDanteAudioSource:",
                    audioDest);

                return null;
            }

            if (String.IsNullOrEmpty(txChannel))
            {
                traceSource.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "{0} tx device is {1} but tx channel is unspecified for rx channel {2} subscription.",
                    "GetSubscriptionDanteAudioSource:",
                    txDevice,
                    rxChannel);

                return null;
            }

            // Look up a Dante audio source in the appropriate registry.
            var danteAudioSource = AudioSourceLookup.Instance.Lookup(txDevice, txChannel);

            if (danteAudioSource == null)
            {
                traceSource.TraceEvent(
                    TraceEventType.Verbose,
                    0,
                    "{0} no Dante audio source known for {1}.{2}.",
                    "GetSubscriptionDanteAudioSource:",
                    txDevice, txChannel);

                return null;
            }

            return danteAudioSource;
        }

        /// <summary>
        /// Gets the RENSAVIA67 source the specified <paramref name="audioDest" /> is subscribed to, if appropriate. Looks
        /// this up among the valid SDP descriptors. Return <c>null</c> if <paramref name="audioDest" /> does not
        /// have an RX channel, if it has no RENSAVIA67 flow subscription, or if no valid SDP descriptor matches it.
        /// </summary>
        public static Rensavia67AudioSource GetSubscriptionRensavia67AudioSource(
            this IDanteAudioDest audioDest, TraceSource traceSource)
        {
            PriroraAssert.Assert(traceSource != null, "trace is null");

            var rxChannel = audioDest.RxChannel;

            if (rxChannel == null)
            {
                traceSource.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "{0} dest {1} has no RX channel.",
                    "GetSubscriptionRensavia67AudioSource:",
                    audioDest);

                return null;
            }

            // Both values stay zero unless the channel reports an RENSAVIA67 flow subscription.
            ulong sdpGuid = 0;
            ushort rensavia67Flow = 0;

            if (!rxChannel.GetRensavia67FlowSubscriptionData(ref sdpGuid, ref rensavia67Flow))
            {
                return null;
            }

            var descriptor = Sdp.GetAllValidSdpDescriptors().FirstOrDefault(MatchesSdpGuid);

            // The returned source carries the descriptor's Guid while the match was made on the
            // session id, so both must identify the same SDP.
            return (descriptor != null) ? new Rensavia67AudioSource(descriptor.Guid, rensavia67Flow) : null;

            bool MatchesSdpGuid(Sdp sdp) => (sdp.Session.Id == sdpGuid);
        }


        /// <summary>
        /// Gets the source the specified <paramref name="danteAudioDest" /> is subscribed to, if appropriate. Looks
        /// this up in a registry in the constituent modules. Uses the subscription to determine the corresponding
        /// addresses. Returns a Tempest routing <c>Result</c>.
        /// </summary>
        public static Result GetAddressesEquivalentToSubscription(
            this IDanteAudioDest danteAudioDest, TraceSource traceSource,
            out Address sourceAddress, out Address destAddress)
        {
            PriroraAssert.Assert(danteAudioDest != null, "danteAudioDest != null");

            // Both outputs are fully masked on every failure path; destAddress is filled before
            // the source lookup, so a failure after that point returns a real dest address.
            sourceAddress = Address.FullyMasked;
            destAddress = Address.FullyMasked;

            // Find domain associated with audio dest.
            var destDomain = DanteIoRegistry.Instance.Dests.GetDomain(danteAudioDest);

            if (destDomain == null)
            {
                traceSource.TraceEvent(
                    TraceEventType.Warning,
                    0,
                    "{0} no domain known for Dante audio dest {1}.",
                    "GetAddressesEquivalentToSubscription:",
                    danteAudioDest);

                return Result.UnknownDestination;
            }

            destAddress = destDomain.Address;

            var danteAudioSource = GetSubscriptionDanteAudioSource(danteAudioDest, traceSource);

            // A dest that is simply unsubscribed and one whose source is unknown both give the
            // same not-found result.
            if (danteAudioSource == null)
            {
                // No subscription found.
                return Result.UnknownSource;
            }

            var sourceDomain = DanteIoRegistry.Instance.Sources.GetDomain(danteAudioSource);

            if (sourceDomain == null)
            {
                traceSource.TraceEvent(
                    TraceEventType.Warning,
                    0,
                    "{0} no domain known for Dante audio source {1}.",
                    "GetAddressesEquivalentToSubscription:",
                    danteAudioSource);

                return Result.UnknownSource;
            }

            sourceAddress = sourceDomain.Address;

            return Result.Ok;
        }
    }
}
