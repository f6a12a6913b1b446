/*
 * Reads, once at construction, which TX device and channel a dest's RX channel names as its
 * subscription, and later looks that pair up as a Dante audio source. The constructor stops at the
 * first missing piece, logs it, and leaves DestHasSubscription false, so ResolveSource returns
 * null without doing a lookup. A device name of "." is replaced by the local host device's
 * provisional name.
 */
using System.Diagnostics;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.IO;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting {
    /// <summary>
    ///   For a given dante audio dest, locates the dante audio source which that dest is likely subscribed to.
    /// </summary>
    internal sealed class SubscriptionSourceResolver : DisposableObject {
        private const string LogPrefix = "SubscriptionSourceResolver: ";
        private readonly TraceSource trace;

        private readonly string txDeviceName;
        private readonly string txChannelName;

        /// <summary>
        /// Set to true only in the constructor's last step, after both names are known.
        /// </summary>
        private bool destHasSubscription;

        public SubscriptionSourceResolver(IDanteAudioDest danteAudioDest, TraceSource trace) {
            this.trace = trace;

            RxChannel rxChannel = danteAudioDest.RxChannel;
            if (rxChannel == null) {
                trace.TraceEvent(TraceEventType.Error, 0,
                    "{0} dest {1} has no RX channel.",
                    LogPrefix, danteAudioDest);
                return;
            }

            // The subscription names are read through a cast to the SolteRen RxChannel type.
            txDeviceName = ((SolteRen.Routing.RxChannel)rxChannel).SubscriptionDeviceName;

            if (txDeviceName == null) {
                trace.TraceEvent(TraceEventType.Verbose, 0,
                    "{0} no subscription device specified for dest {1}.",
                    LogPrefix, danteAudioDest);
                return;
            }

            // A "." means the dest subscribes to its own device. The host's provisional name is
            // used in its place so that the lookup gets a real device name.
            if (txDeviceName == ".") {
                // Handle local loop-back case:
                RoutingDevice hostDevice = rxChannel.HostDevice;
                if (hostDevice == null) {
                    trace.TraceEvent(TraceEventType.Error, 0,
                        "{0} host device of dest {1} is unavailable.",
                        LogPrefix, danteAudioDest);
                    return;
                }

                txDeviceName = ((SolteRen.Routing.Device)hostDevice).Names.ProvisionalName;
                if (string.IsNullOrEmpty(txDeviceName)) {
                    trace.TraceEvent(TraceEventType.Warning, 0,
                        "{0} dest {1} is looped-back but the local device name is unavailable.",
                        LogPrefix, danteAudioDest);
                    return;
                }
            }

            // The channel name is read in the loop-back case as well, where it names a TX channel
            // on the host device.
            txChannelName = ((SolteRen.Routing.RxChannel)rxChannel).SubscriptionChannelName;
            if (txChannelName == null) {
                // Subscribed dante device is missing tx channel name.
                trace.TraceEvent(TraceEventType.Error, 0,
                    "{0} tx device is {1} but tx channel is unspecified for rx channel {2} subscription.",
                    LogPrefix, txDeviceName, rxChannel);
                return;
            }

            DestHasSubscription = true;
        }

        public bool DestHasSubscription {
            get { return destHasSubscription; }
            private set { destHasSubscription = value; }
        }

        /// <summary>
        /// Returns null, with no lookup, when the constructor did not find a full subscription. A
        /// lookup that finds nothing is traced at Information level and also returns null.
        /// </summary>
        public IDanteAudioSource ResolveSource(AudioSourceLookup audioSourceLookup) {
            if (!DestHasSubscription) {
                return null;
            }

            IDanteAudioSource audioSource = audioSourceLookup.Lookup(txDeviceName, txChannelName);
            if (audioSource == null) {
                trace.TraceEvent(TraceEventType.Information, 0,
                    "{0} no Dante audio source known for {1}.{2}.",
                    LogPrefix, txDeviceName, txChannelName);
                return null;
            }

            return audioSource;
        }
    }
}
