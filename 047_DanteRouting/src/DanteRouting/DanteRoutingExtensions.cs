/*
 * Extension helpers that answer subscription questions for Dante receive channels and turn a
 * receive channel's current subscription into a Dante audio source, an RENSAVIA67 source, or a
 * pair of routing addresses. Subscription state is always read from the dest's RxChannel. Dante
 * sources are resolved by device and channel name through AudioSourceLookup.Instance, RENSAVIA67
 * sources by flow id against the valid SDP descriptors, and addresses through the domains held by
 * DanteIoRegistry.Instance. GetAddressesEquivalentToSubscription builds on
 * GetSubscriptionDanteAudioSource. Failed lookups are traced and reported as null or a Result
 * code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SolteRen.Browsing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.IO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;
using IDanteAudioSource = PRIRORA.DanteRouting.IDanteAudioSource;

namespace PRIRORA.DanteRouting
{
    internal static class DanteRoutingExtensions
    {
        /// <summary>
        ///     Returns a value indicating if the specified <paramref name="firstAddress" /> and
        ///     <paramref name="secondAddress" /> are routed to one another in the specified RouteDatabase.
        /// </summary>
        /// <param name="routeDatabase">The RouteDatabase in which to perform the tests.</param>
        /// <param name="firstAddress">First address.</param>
        /// <param name="secondAddress">Second address.</param>
        /// <returns>
        ///     Boolean value indicating if <paramref name="firstAddress" /> and <paramref name="secondAddress" />
        ///     are routed to one another.
        /// </returns>
        public static bool AreRoutedToEachOther(this RouteDatabase routeDatabase, Address firstAddress, Address secondAddress)
        {
            PriroraAssert.Assert(routeDatabase != null, "AreRoutedToEachOther: routeDatabase is null");
            // A route counts as present only when GetRoute returns an entry for the addresses in
            // the order given.
            return routeDatabase.GetRoute(firstAddress, secondAddress) != null;
        }

        /// <summary>
        ///     Returns a value indicating if the RX channel of the specified <paramref name="dest" /> has a subscription.
        /// </summary>
        /// <param name="dest">The destination to test.</param>
        /// <returns><c>true</c> if the destination has an RX channel with a subscription; otherwise <c>false</c>.</returns>
        public static bool HasSubscription(this IDanteAudioDest dest)
        {
            // Parameter verification
            PriroraAssert.Assert(dest != null, "dest is null");


            RxChannel rxChannel = dest.RxChannel;
            // A null RX channel, or one whose subscription name is null or empty, both count as no
            // subscription.
            return rxChannel != null && !string.IsNullOrEmpty(rxChannel.SubscriptionName);
        }

        public static bool IsSubscribedTo(this IDanteAudioDest audioDest, IDanteAudioSource danteAudioSource)
        {
            // Parameter verification
            PriroraAssert.Assert(audioDest != null, "audioDest is null");
            PriroraAssert.Assert(danteAudioSource != null, "danteAudioSource is null");

            return audioDest.RxChannel.IsSubscribedTo(danteAudioSource.TxChannel);
        }

        public static bool IsSubscribedTo(this IDanteAudioDest audioDest, Rensavia67AudioSource rensavia67AudioSource)
        {
            // Parameter verification
            PriroraAssert.Assert(audioDest != null, "audioDest is null");
            PriroraAssert.Assert(rensavia67AudioSource != null, "rensavia67AudioSource is null");

            // An RENSAVIA67 subscription is matched by the stream's SDP identity and slot rather than
            // by device and channel name.
            return audioDest.RxChannel.IsSubscribedTo(rensavia67AudioSource.SdpGuid, rensavia67AudioSource.Slot);
        }

        public static IEnumerable<IDanteAudioDest> GetSubscribedDests(
            this IEnumerable<IDanteAudioSource> sources, DanteIoRegistry danteIoRegistry)
        {
            // Parameter verification
            PriroraAssert.Assert(sources != null, "sources is null");
            PriroraAssert.Assert(danteIoRegistry != null, "danteIORegistry is null");

            // Only dests that currently have a subscription are considered, snapshotted once into
            // a list that the per-source step below shrinks.
            var dests = danteIoRegistry.Dests.AllRoutables.Where(d => d.HasSubscription()).ToList();

            // With no subscribed dests the sources are never enumerated. Otherwise the SelectMany
            // is deferred, so the matching and removal happen only as the result is consumed.
            return dests.Count == 0
                ? Enumerable.Empty<IDanteAudioDest>()
                : sources.Distinct().SelectMany(source =>
                    {
                        // ToArray materialises the matches so the list can be modified in the loop
                        // below without invalidating an active enumeration over it.
                        var subscribedDests = dests.Where(d => d.IsSubscribedTo(source)).ToArray();
                        foreach (var dest in subscribedDests)
                            dests.Remove(dest);
                        return subscribedDests;
                    }
                );
        }

        /// <summary>
        /// Only trace is asserted here. The dest is dereferenced directly.
        /// </summary>
        public static IDanteAudioSource GetSubscriptionDanteAudioSource(this IDanteAudioDest dest, TraceSource trace)
        {
            // Parameter verification
            PriroraAssert.Assert(trace != null, "trace is null");

            RxChannel rxChannel = dest.RxChannel;
            if (rxChannel == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    "{0} dest {1} has no RX channel.", "GetSubscriptionDanteAudioSource:", dest
                );
                return null;
            }
            string subscriptionDeviceName, subscriptionChannelName;
            rxChannel.GetSubscriptionData(out subscriptionDeviceName, out subscriptionChannelName);

            // An empty device name is the normal "not subscribed" case and is traced as Verbose. A
            // device without a channel name is inconsistent and is traced as Error.
            if (string.IsNullOrEmpty(subscriptionDeviceName))
            {
                trace.TraceEvent(TraceEventType.Verbose, 0,
                    "{0} no subscription device specified for dest {1}.", "GetSubscriptionDanteAudioSource:", dest
                );
                return null;
            }
            if (string.IsNullOrEmpty(subscriptionChannelName))
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    "{0} tx device is {1} but tx channel is unspecified for rx channel {2} subscription.",
                    "GetSubscriptionDanteAudioSource:", subscriptionDeviceName, rxChannel
                );
                return null;
            }

            // The subscription is resolved by device and channel name, so a name with no
            // registered source returns null even though the dest is subscribed.
            IDanteAudioSource danteAudioSource = AudioSourceLookup.Instance.Lookup(subscriptionDeviceName,
                subscriptionChannelName)
            ;
            if (danteAudioSource == null)
            {
                trace.TraceEvent(TraceEventType.Verbose, 0,
                    "{0} no Dante audio source known for {1}.{2}.", "GetSubscriptionDanteAudioSource:",
                    subscriptionDeviceName, subscriptionChannelName
                );
                return null;
            }

            return danteAudioSource;
        }

        public static Rensavia67AudioSource GetSubscriptionRensavia67AudioSource(this IDanteAudioDest dest, TraceSource trace)
        {
            // Parameter verification
            PriroraAssert.Assert(trace != null, "trace is null");

            RxChannel rxChannel = dest.RxChannel;
            if (rxChannel == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    "{0} dest {1} has no RX channel.", "GetSubscriptionRensavia67AudioSource:", dest
                );
                return null;
            }

            ulong flowId = 0;
            ushort slot = 0;
            // Returns null when the RX channel reports no RENSAVIA67 flow subscription; flowId and slot
            // are only meaningful after a true result.
            if (!rxChannel.GetRensavia67FlowSubscriptionData(ref flowId, ref slot))
                return null;
            // The `is var sdp` pattern always matches, so this condition reduces to sdp == null.
            // The first valid descriptor whose session Id equals the flow id is used, and null is
            // returned when none matches.
            if (
                Sdp.GetAllValidSdpDescriptors()
                    .FirstOrDefault(descriptor => descriptor.Session.Id == flowId) is var sdp
                && sdp == null)
                return null;

            // The source is identified by the descriptor's Guid plus the RX channel's slot. These
            // are the same two values IsSubscribedTo compares for RENSAVIA67 sources.
            return new Rensavia67AudioSource(sdp.Guid, slot);
        }

        /// <summary>
        /// Both out addresses start as Address.FullyMasked. destAddress is filled before the source
        /// is resolved, so a SourceNotFound result still carries the dest's domain address, while
        /// DestNotFound leaves both masked.
        /// </summary>
        public static Result GetAddressesEquivalentToSubscription(this IDanteAudioDest danteAudioDest, TraceSource trace,
            out Address sourceAddress,
            out Address destAddress)
        {
            // Parameter verification
            PriroraAssert.Assert(danteAudioDest != null, "danteAudioDest != null");

            sourceAddress = Address.FullyMasked;
            destAddress = Address.FullyMasked;

            // Despite its name, this variable holds the single domain of this dest, looked up in
            // the registry's Dests.
            Domain dests = DanteIoRegistry.Instance.Dests.GetDomain(danteAudioDest);
            if (dests == null)
            {
                trace.TraceEvent(TraceEventType.Warning, 0,
                    "{0} no domain known for Dante audio dest {1}.", "GetAddressesEquivalentToSubscription:", danteAudioDest
                );
                return Result.DestNotFound;
            }
            destAddress = dests.Address;

            // Only the device and channel name subscription is consulted here.
            // GetSubscriptionRensavia67AudioSource is not used, so no RENSAVIA67 source is
            // produced by this path.
            IDanteAudioSource danteAudioSource = GetSubscriptionDanteAudioSource(danteAudioDest, trace);
            if (danteAudioSource == null)
                return Result.SourceNotFound;

            // Despite its name, this variable holds the source's domain, looked up in the
            // registry's Sources.
            Domain dest = DanteIoRegistry.Instance.Sources.GetDomain(danteAudioSource);
            if (dest == null)
            {
                trace.TraceEvent(TraceEventType.Warning, 0,
                    "{0} no domain known for Dante audio source {1}.", "GetAddressesEquivalentToSubscription:",
                    danteAudioSource
                );
                return Result.SourceNotFound;
            }
            sourceAddress = dest.Address;
            return Result.RequestAccepted;
        }
    }
}
