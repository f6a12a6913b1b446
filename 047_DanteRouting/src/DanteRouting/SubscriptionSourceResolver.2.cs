/*
 * Reads a Dante receive channel's subscription to get the device and channel names of its
 * transmitter, then looks that pair up as a Dante audio source. The constructor does all the
 * reading and sets DestHasSubscription only when both names are known. Any missing piece is traced
 * and leaves the object without a subscription. ResolveSource returns null unless a subscription
 * was found and the lookup succeeds.
 */
using System.Diagnostics;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.IO;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;
using DanteRxChannel = PRIRORA.DanteDotNet.Routing.RxChannel;

namespace PRIRORA.DanteRouting
{
    internal sealed class SubscriptionSourceResolver : DisposableObject
    {
        private const string LogPrefix = "SubscriptionSourceResolver: ";
        private readonly TraceSource trace;
        private readonly string txDeviceName;
        private readonly string txChannelName;
        /// <summary>
        /// This stays false on every early return from the constructor. ResolveSource relies on it
        /// to know that both name fields are set.
        /// </summary>
        private bool destHasSubscription;

        public SubscriptionSourceResolver(IDanteAudioDest danteAudioDest, TraceSource trace)
        {
            this.trace = trace;
            DanteRxChannel rxChannel = danteAudioDest.RxChannel;
            if (rxChannel == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                                 "{0} dest {1} has no RX channel.", LogPrefix, danteAudioDest);   
                return;
            }

            // Only null ends the search here, so an empty device name is passed on to the lookup.
            txDeviceName = rxChannel.SubscriptionDeviceName;
            if (txDeviceName == null)
            {
                trace.TraceEvent(TraceEventType.Verbose, 0,
                                 "{0} no subscription device specified for dest {1}.", LogPrefix, danteAudioDest);   
                return;
            }
            // The "." device name is replaced by the host device's provisional name, so the lookup
            // below receives a concrete device name.
            if (txDeviceName == ".")
            {
                // Loop-back subscription.
                RoutingDevice localDevice = rxChannel.HostDevice;
                if (localDevice == null)
                {
                    trace.TraceEvent(TraceEventType.Error, 0,
                                     "{0} host device of dest {1} is unavailable.", LogPrefix, danteAudioDest);   
                    return;
                }

                txDeviceName = localDevice.Names.ProvisionalName;
                // Unlike the null-only check above, an empty provisional name also ends
                // construction here, and it is traced at Warning rather than Error.
                if (string.IsNullOrEmpty(txDeviceName))
                {
                    trace.TraceEvent(TraceEventType.Warning, 0,
                                ("{0} dest {1} is looped-back but the local device name is unavailable."),
                                LogPrefix, danteAudioDest);
                    return;
                }
            }
            
            txChannelName = rxChannel.SubscriptionChannelName;
            if (txChannelName == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                                 "{0} tx device is {1} but tx channel is unspecified for rx " +
                                 "channel {2} subscription.", LogPrefix, txDeviceName, rxChannel);  
                return;
            }

            // This line is reached only when both the device and channel names are non-null.
            DestHasSubscription = true;
        }

        public bool DestHasSubscription
        {
            get { return destHasSubscription; }
            private set { destHasSubscription = value; }
        }

        public IDanteAudioSource ResolveSource(AudioSourceLookup audioSourceLookup)
        {
            if (!DestHasSubscription)
            {
                return null;
            }

            // The lookup runs on each call and is not cached, so a source registered after
            // construction can still be found.
            var audioSource = audioSourceLookup.Lookup(txDeviceName, txChannelName);
            if (audioSource == null)
            {
                this.trace.TraceEvent(TraceEventType.Information, 0,
                                 "{0} no Dante audio source known for {1}.{2}.", LogPrefix,
                                 txDeviceName, txChannelName);
                return null;
            }

            return audioSource;
        }
    }
}
