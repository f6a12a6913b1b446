/*
 * Resolves the Dante audio source that a dest's Rx channel subscribes to. The constructor reads
 * the subscription device and channel names, replacing the device name "." with the Rx host
 * device's provisional name, and sets DestHasSubscription only when every piece is present; each
 * missing piece is traced and ends construction early. FindSource then looks the device and
 * channel pair up in the given AudioSourceLookup, returning null when there is no subscription or
 * no match.
 */
using System.Diagnostics;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.IO;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting
{
    internal sealed class SubscriptionSourceResolver
        : DisposableObject
    {
        private const string LogPrefix = "SubscriptionSourceResolver: ";
        private readonly TraceSource trace;
        private readonly string deviceName;
        private readonly string channelName;
        private bool destHasSubscription;

        public SubscriptionSourceResolver(
            IDanteAudioDest dest, TraceSource traceSource)
        {
            // Stored before any early return so FindSource can still trace.
            trace = traceSource;
            var rxChannel = dest.RxChannel;
            if (rxChannel is null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    $"{LogPrefix} dest {dest} has no RX channel.");
                return;
            }

            deviceName = rxChannel.SubscriptionDeviceName;
            if (deviceName is null)
            {
                traceSource.TraceEvent(TraceEventType.Verbose, 0,
                    $"{LogPrefix} no subscription device specified for dest {dest}.");
                return;
            }

            // A "." device name means the Rx channel's own host device, a loop-back, so that
            // device's provisional name is used for the lookup instead.
            if (deviceName == ".")
            {
                var rxHostDevice = rxChannel.HostDevice;
                if (rxHostDevice is null)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0,
                        $"{LogPrefix} host device of dest {dest} is unavailable.");
                    return;
                }

                deviceName = rxHostDevice.Names.ProvisionalName;
                if (string.IsNullOrEmpty(deviceName))
                {
                    traceSource.TraceEvent(TraceEventType.Warning, 0,
                        $"{LogPrefix} dest {dest} is looped-back but the local device name is unavailable.");
                    return;
                }
            }

            channelName = rxChannel.SubscriptionChannelName;
            if (channelName is null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    $"{LogPrefix} tx device is {deviceName} but tx channel is unspecified for rx channel {rxChannel} subscription.");
                return;
            }

            // Reached only when both names are set; every early return above leaves this false.
            DestHasSubscription = true;
        }

        public bool DestHasSubscription
        {
            get => destHasSubscription;
            private set => destHasSubscription = value;
        }

        public IDanteAudioSource FindSource(AudioSourceLookup audioSourceLookup)
        {
            // Without a subscription, deviceName or channelName may be null, so the lookup is
            // skipped.
            if (!DestHasSubscription)
            {
                return null;
            }

            var result = audioSourceLookup.Lookup(deviceName, channelName);
            if (result is null)
            {
                trace.TraceEvent(TraceEventType.Information, 0,
                    $"{LogPrefix} no Dante audio source known for {deviceName}.{channelName}.");
                return null;
            }

            return result;
        }
    }
}
