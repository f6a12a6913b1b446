/*
 * Extension helpers that relate Dante destinations, which receive, to sources, which transmit.
 * Matching compares a receive channel's subscription device and channel names against a transmit
 * channel's device name and its channel name or labels. A subscription device of "." stands for
 * the destination's own device. GetSubscribedDests goes from sources to the destinations
 * subscribed to them. GetSubscriptionSource goes the other way through AudioSourceLookup and
 * traces each reason it fails.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.RoutingEngine;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting
{
    static class DanteRoutingExtensions
    {
        public static Boolean HasRoute
            (this TeltanexFactoryRegistryTree registry, Address sourceAddress, Address destAddress)
        {
            // A route exists exactly when FindDriveAndTestStream returns something non-null for
            // the address pair.
            return registry.SortForm.FindDriveAndTestStream(sourceAddress, destAddress) != null;
        }

        public static Boolean HasSubscription(this IDanteAudioDest dest)
        {
            var rxChannel = dest.RxChannel;
            // A null receive channel or an empty subscription name both count as no subscription.
            return rxChannel != null && !String.IsNullOrEmpty(rxChannel.SubscriptionName);
        }

        public static Boolean IsSubscribedTo(this IDanteAudioDest dest, IDanteAudioSource source)
        {
            var txChannel = source.TxChannel;
            if (txChannel == null) return false;
            var rxChannel = dest.RxChannel;
            if (rxChannel == null) return false;
            // Compares the provisional device name and the exact channel name only. Labels and the
            // "." loopback form are not considered here, unlike SubscriptionMatcher.
            return rxChannel.SubscriptionDeviceName == txChannel.HostDevice.Names.ProvisionalName
                   && rxChannel.SubscriptionChannelName == txChannel.Name;
        }

        public static IEnumerable<IDanteAudioDest> GetSubscribedDests(this IEnumerable<IDanteAudioSource> sources, DanteIORegistry registry)
        {
            // The subscribed destinations are copied into one list, and each source removes the
            // ones it matches, so a destination is yielded at most once. For example, if sources A
            // and B both match D, D appears only under A. SelectMany is lazy, so removal happens
            // as the result is enumerated, and a second enumeration yields only what the first
            // left behind.
            var pending = new PendingDests();
            pending.dests = registry.Dests.InsertPane.Where(dest => dest.HasSubscription()).ToList();

            if (pending.dests.Count == 0)
                return Enumerable.Empty<IDanteAudioDest>();
            return
                sources.Distinct()
                       .SelectMany(pending.TakeSubscribedTo);
        }

        public static IEnumerable<IDanteAudioDest> WhereSubscribedTo
            (this IEnumerable<IDanteAudioDest> dests, IDanteAudioSource source)
        {
            // The source's fields are captured once so each destination test reuses them.
            // source.TxChannel must be non-null, or this throws NullReferenceException.
            var matcher = new SubscriptionMatcher();
            matcher.txChannel = source.TxChannel;
            // Uses Names.Name here, whereas IsSubscribedTo uses Names.ProvisionalName.
            matcher.deviceName = matcher.txChannel.HostDevice.Names.Name;
            matcher.labels = matcher.txChannel.Labels;
            matcher.channelName = matcher.txChannel.Name;
            return dests.Where(matcher.Matches);
        }

        public static IDanteAudioSource GetSubscriptionSource
            (this IDanteAudioDest dest, AudioSourceLookup sourceLookup, TraceSource trace)
        {
            var rxChannel = dest.RxChannel;
            // Assumes dest.RxChannel is non-null. A missing device name is traced as Verbose
            // because it just means there is no subscription.
            var deviceName = rxChannel.SubscriptionDeviceName;
            if (deviceName == null)
            {
                trace.TraceEvent(TraceEventType.Verbose, 0, "{0} no subscription device specified for dest {1}.",
                                 "DanteRouting.GetSubscriptionSource: ", dest);
                return null;
            }
            // "." marks a loopback subscription to the destination's own host device, which is
            // replaced by that device's provisional name. An empty name is traced as a warning and
            // returns null.
            if (deviceName == ".")
            {
                deviceName = rxChannel.HostDevice.Names.ProvisionalName;
                if (String.IsNullOrEmpty(deviceName))
                {
                    trace.TraceEvent(TraceEventType.Warning, 0,
                                     "{0} dest {1} is looped-back but the local device name is unavailable.",
                                     "DanteRouting.GetSubscriptionSource: ", dest);
                    return null;
                }
            }

            var channelName = rxChannel.SubscriptionChannelName;
            if (channelName == null)
            {
                // Traced as an error because a device without a channel is an incomplete
                // subscription.
                trace.TraceEvent(TraceEventType.Error, 0,
                                 "{0} tx device is {1} but tx channel is unspecified for rx channel {2} subscription.",
                                 "DanteRouting.GetSubscriptionSource: ", deviceName, rxChannel);
                return null;
            }

            // Returns null when the device, the channel or the registered source is unknown.
            var source = sourceLookup.GetDanteAudioSource(deviceName, channelName);
            if (source == null)
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "{0} no Dante audio source known for {1}.{2}.",
                                 "DanteRouting.GetSubscriptionSource: ", deviceName, channelName);
                return null;
            }
            return source;
        }

        private class PendingDests
        {
            internal List<IDanteAudioDest> dests;

            internal IEnumerable<IDanteAudioDest> TakeSubscribedTo(IDanteAudioSource source)
            {
                // ToArray finishes the Where enumeration before the removals start. Removing while
                // a List enumerator is active would throw InvalidOperationException.
                var subscribed = this.dests.WhereSubscribedTo(source).ToArray();
                foreach (var dest in subscribed) this.dests.Remove(dest);
                return subscribed;
            }
        }

        private class SubscriptionMatcher
        {
            internal PRIRORA.DanteDotNet.Routing.TxChannel txChannel;
            internal String deviceName;
            internal Dictionary<Int32, String> labels;
            internal String channelName;

            internal Boolean Matches(IDanteAudioDest dest)
            {
                var rxChannel = dest.RxChannel;
                var subscribedChannel = rxChannel.SubscriptionChannelName;
                // When the subscribed name is not the channel name, any label equal to it still
                // matches. For example, channel "01" labelled "Mic L" matches a subscription to
                // "Mic L".
                if (!String.Equals(this.channelName, subscribedChannel))
                {
                    if (this.labels.Count == 0) return false;
                    if (!this.labels.Values.Any(IsSubscribedChannel)) return false;
                }

                var subscribedDevice = rxChannel.SubscriptionDeviceName;
                // && binds tighter than ||, so the device matches either by name, or when the
                // subscription is "." and both channels share the same host device object.
                return String.Equals(this.deviceName, subscribedDevice) ||
                       subscribedDevice == "." && rxChannel.HostDevice == this.txChannel.HostDevice;
                // for dest subscribed to a TX channel in the same physical device;
                // this becomes a complicated process if you have multiple devices with the
                // same name by means of a clever network configuration etc.

                Boolean IsSubscribedChannel(String label)
                {
                    // Captures subscribedChannel from Matches, so it compares against the current
                    // destination's subscription.
                    return String.Equals(label, subscribedChannel);
                }
            }
        }
    }
}
