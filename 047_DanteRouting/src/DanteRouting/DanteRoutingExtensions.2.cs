/*
 * These helpers answer whether a route or a Dante subscription exists and map a dest's current
 * subscription back to a source. Subscription checks go through the dest's RxChannel, which is
 * compared against a Dante source's TxChannel or against an RENSAVIA67 source's SDP Guid and slot.
 * GetAddressesEquivalentToSubscription chains three Dante lookups: it maps the dest to its domain
 * address, the dest's subscription to a Dante source via AudioSourceLookup, and that source to its
 * own domain address.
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

namespace PRIRORA.DanteRouting
{
    internal static class DanteRoutingExtensions
    {
        public static bool AreRoutedToEachOther(this RouteDatabase routeDatabase, Address sourceAddress, Address destAddress)
        {
            PriroraAssert.Assert(routeDatabase != null, "AreRoutedToEachOther: routeDatabase is null");

            // This returns true only when the database holds a route for exactly this source and
            // destination pair.
            return routeDatabase.GetRoute(sourceAddress, destAddress) != null;
        }

        public static bool HasSubscription(this IDanteAudioDest dest)
        {
            PriroraAssert.Assert(dest != null, "dest is null");

            RxChannel rxChannel = dest.RxChannel;

            // A dest with no RxChannel counts as unsubscribed, as does one whose SubscriptionName
            // is null or empty.
            return rxChannel != null && !string.IsNullOrEmpty(rxChannel.SubscriptionName);
        }

        public static bool IsSubscribedTo(this IDanteAudioDest audioDest, IDanteAudioSource danteAudioSource)
        {
            PriroraAssert.Assert(audioDest != null, "audioDest is null");
            PriroraAssert.Assert(danteAudioSource != null, "danteAudioSource is null");

            return audioDest.RxChannel.IsSubscribedTo(danteAudioSource.TxChannel);
        }

        public static bool IsSubscribedTo(this IDanteAudioDest audioDest, Rensavia67AudioSource rensavia67AudioSource)
        {
            PriroraAssert.Assert(audioDest != null, "audioDest is null");
            PriroraAssert.Assert(rensavia67AudioSource != null, "rensavia67AudioSource is null");

            // RENSAVIA67 sources are matched by their SDP Guid and slot pair rather than by a TX
            // channel.
            return audioDest.RxChannel.IsSubscribedTo(rensavia67AudioSource.SdpGuid, rensavia67AudioSource.Slot);
        }

        public static IEnumerable<IDanteAudioDest> GetSubscribedDests(this IEnumerable<IDanteAudioSource> sources, DanteIoRegistry danteIoRegistry)
        {
            PriroraAssert.Assert(sources != null, "sources is null");
            PriroraAssert.Assert(danteIoRegistry != null, "danteIORegistry is null");

            // Only subscribed dests can match any source, so filtering them once here keeps each
            // per-source scan short.
            List<IDanteAudioDest> subscribedDests = danteIoRegistry.Dests.AllRoutables.Where(delegate (IDanteAudioDest dest)
            {
                return dest.HasSubscription();
            }).ToList();

            // When no dest is subscribed, an empty sequence is returned and the sources are never
            // enumerated.
            return (subscribedDests.Count == 0) ? Enumerable.Empty<IDanteAudioDest>() : parentSelectMany(sources, subscribedDests);
        }

        private static IEnumerable<IDanteAudioDest> parentSelectMany(IEnumerable<IDanteAudioSource> sources, List<IDanteAudioDest> subscribedDests)
        {
            // Distinct stops a source that is listed twice from being scanned twice. Within one
            // enumeration, each matched dest is removed from the shared list, so a dest is yielded
            // only for the first source it matches and later sources scan fewer dests. SelectMany
            // is deferred, so this removal happens while the result is being enumerated.
            return sources.Distinct().SelectMany(delegate (IDanteAudioSource source)
            {
                // ToArray takes a snapshot of the matches before removal, because removing from
                // subscribedDests while the Where query is still iterating over it would throw.
                IDanteAudioDest[] matchingDests = subscribedDests.Where(dest => dest.IsSubscribedTo(source)).ToArray();

                foreach (IDanteAudioDest matchingDest in matchingDests)
                {
                    subscribedDests.Remove(matchingDest);
                }

                return matchingDests;
            });
        }

        /// <summary>
        /// This resolves the dest's subscription, given as a device name and a TX channel name, to
        /// a Dante source, and returns null with a trace at each step that fails. A missing RX
        /// channel, or a device name without a channel name, is traced as an Error. No device name,
        /// or a pair that AudioSourceLookup does not know, is traced only at Verbose.
        /// </summary>
        public static IDanteAudioSource GetSubscriptionDanteAudioSource(this IDanteAudioDest dest, TraceSource trace)
        {
            PriroraAssert.Assert(trace != null, "trace is null");

            RxChannel rxChannel = dest.RxChannel;

            if (rxChannel == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "{0} dest {1} has no RX channel.", "GetSubscriptionDanteAudioSource:", dest);

                return null;
            }

            rxChannel.GetSubscriptionData(out var subscriptionDeviceName, out var subscriptionTxChannelName);

            if (string.IsNullOrEmpty(subscriptionDeviceName))
            {
                trace.TraceEvent(TraceEventType.Verbose, 0, "{0} no subscription device specified for dest {1}.", "GetSubscriptionDanteAudioSource:", dest);

                return null;
            }

            if (string.IsNullOrEmpty(subscriptionTxChannelName))
            {
                trace.TraceEvent(TraceEventType.Error, 0, "{0} tx device is {1} but tx channel is unspecified for rx channel {2} subscription.", "GetSubscriptionDanteAudioSource:", subscriptionDeviceName, rxChannel);

                return null;
            }

            IDanteAudioSource danteAudioSource = AudioSourceLookup.Instance.Lookup(subscriptionDeviceName, subscriptionTxChannelName);

            if (danteAudioSource == null)
            {
                trace.TraceEvent(TraceEventType.Verbose, 0, "{0} no Dante audio source known for {1}.{2}.", "GetSubscriptionDanteAudioSource:", subscriptionDeviceName, subscriptionTxChannelName);

                return null;
            }

            return danteAudioSource;
        }

        /// <summary>
        /// Resolves an RENSAVIA67 flow subscription to a source identified by the SDP descriptor's Guid
        /// and the slot. Returns null if the flow data is absent or no valid descriptor has the
        /// session id.
        /// </summary>
        public static Rensavia67AudioSource GetSubscriptionRensavia67AudioSource(this IDanteAudioDest dest, TraceSource trace)
        {
            PriroraAssert.Assert(trace != null, "trace is null");

            RxChannel rxChannel = dest.RxChannel;

            if (rxChannel == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "{0} dest {1} has no RX channel.", "GetSubscriptionRensavia67AudioSource:", dest);

                return null;
            }

            // Both values must be initialised because they are passed by ref.
            ulong remoteSdpId = 0uL;
            ushort remoteSdpSlot = 0;

            // A false result means the channel holds no RENSAVIA67 flow subscription, so no source
            // exists and nothing is traced.
            if (!rxChannel.GetRensavia67FlowSubscriptionData(ref remoteSdpId, ref remoteSdpSlot))
            {
                return null;
            }

            // The first valid descriptor whose session id matches is used. The returned source is
            // a new object built from that descriptor's Guid and the subscribed slot.
            var remoteSdp = Sdp.GetAllValidSdpDescriptors().FirstOrDefault(sdp => sdp.Session.Id == remoteSdpId);

            if (remoteSdp == null)
            {
                return null;
            }

            return new Rensavia67AudioSource(remoteSdp.Guid, remoteSdpSlot);
        }

        public static Result GetAddressesEquivalentToSubscription(this IDanteAudioDest danteAudioDest, TraceSource trace, out Address sourceAddress, out Address destAddress)
        {
            PriroraAssert.Assert(danteAudioDest != null, "danteAudioDest != null");

            // Both outputs start as Address.FullyMasked so that every return path leaves them
            // assigned. On the InactiveSource returns, destAddress already holds the dest's domain
            // address.
            sourceAddress = Address.FullyMasked;
            destAddress = Address.FullyMasked;

            Domain domain = DanteIoRegistry.Instance.Dests.GetDomain(danteAudioDest);

            if (domain == null)
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "{0} no domain known for Dante audio dest {1}.", "GetAddressesEquivalentToSubscription:", danteAudioDest);

                return Result.UnrecognisedDestinationAddress;
            }

            destAddress = domain.Address;

            IDanteAudioSource sourceFromSubscription = danteAudioDest.GetSubscriptionDanteAudioSource(trace);

            if (sourceFromSubscription == null)
            {
                // An unresolvable subscription is reported as InactiveSource, and
                // GetSubscriptionDanteAudioSource has already traced the reason.
                return Result.InactiveSource;
            }

            Domain domain2 = DanteIoRegistry.Instance.Sources.GetDomain(sourceFromSubscription);

            if (domain2 == null)
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "{0} no domain known for Dante audio source {1}.", "GetAddressesEquivalentToSubscription:", sourceFromSubscription);

                return Result.InactiveSource;
            }

            sourceAddress = domain2.Address;

            return Result.Success;
        }
    }
}
