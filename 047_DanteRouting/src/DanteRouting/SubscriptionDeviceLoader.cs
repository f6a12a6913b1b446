using System.Diagnostics;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.IO;
using PRIRORA.UtilsLib;
using TsEventType = System.Diagnostics.TraceEventType;

namespace PRIRORA.DanteRouting
{
    /// <summary>
    /// Class to get valid information about the subscription from some <see cref="IDanteAudioDest"/>.
    /// This is useful information about currently active state of the Dante network.
    /// </summary>
    internal sealed class SubscriptionDeviceLoader : DisposableObject
    {
        /// <summary>
        /// Prefix for tracing.
        /// </summary>
        private const string LogPrefix = "SubscriptionSourceResolver: ";

        /// <summary>
        /// The <see cref="TraceSource"/> that this instance uses to
        /// give (e.g. verbose) information into user aid.
        /// </summary>
        private readonly TraceSource traceSource;

        /// <summary>
        /// Name of the subscribed device for the <see cref="IDanteAudioDest"/>
        /// used to construct this object.
        /// </summary>
        private readonly string subscriptionDeviceName;

        /// <summary>
        /// Name of the subscribed channel for the <see cref="IDanteAudioDest"/>
        /// used to construct this object.
        /// </summary>
        private readonly string subscriptionChannelName;

        /// <summary>
        /// Backing field to indicate whether the subscription information
        /// is valid for this object.
        /// </summary>
        private bool destHasSubscription;

        /// <summary>
        /// Object constructor. Loading really does nothing more than get the names
        /// of the subscription.  No lookups take place.
        /// </summary>
        /// <param name="danteAudioDest">Object whose subscription we want to query.</param>
        /// <param name="trace"><see cref="TraceSource"/> to use to log
        ///     verbose information for user aid.
        /// </param>
        public SubscriptionDeviceLoader(IDanteAudioDest danteAudioDest, TraceSource trace)
        {
            traceSource = trace;

            // Every early return below leaves DestHasSubscription false, so Lookup yields null for
            // any incomplete subscription.
            var rxChannel = danteAudioDest.RxChannel;
            // we can't proceed if we haven't got an rx channel.
            if (rxChannel == null)
            {
                trace.TraceEvent(TsEventType.Error, 0, "{0} dest {1} has no RX channel.",
                    LogPrefix, danteAudioDest);
                return;
            }

            // now we want to get the subscribed-to device which may not be the current device.
            subscriptionDeviceName = rxChannel.SubscriptionDeviceName;
            if (subscriptionDeviceName == null)
            {
                trace.TraceEvent(TsEventType.Verbose, 0, "{0} no subscription device specified for dest {1}.",
                    LogPrefix, danteAudioDest);
                return;
            }

            // If the device name is the special name "." then I just need to get the local device name
            if (subscriptionDeviceName == ".")
            {
                var hostDevice = rxChannel.HostDevice;
                if (hostDevice == null)
                {
                    trace.TraceEvent(TsEventType.Error, 0, "{0} host device of dest {1} is unavailable.",
                        LogPrefix, danteAudioDest);
                    return;
                }
                subscriptionDeviceName = hostDevice.Names.ProvisionalName;
                // Unlike the null check above, an empty name also counts as missing here.
                if (string.IsNullOrEmpty(subscriptionDeviceName))
                {
                    trace.TraceEvent(TsEventType.Warning, 0,
                        "{0} dest {1} is looped-back but the local device name is unavailable.",
                        LogPrefix, danteAudioDest);
                    return;
                }
            }

            subscriptionChannelName = rxChannel.SubscriptionChannelName;
            // The channel name is only read once a device name is known; both are needed for the
            // lookup.
            if (subscriptionChannelName == null)
            {
                trace.TraceEvent(TsEventType.Error, 0,
                    "{0} tx device is {1} but tx channel is unspecified for rx channel {2} subscription.",
                    LogPrefix, subscriptionDeviceName, rxChannel);
                return;
            }
            // Set only when the device and channel names are both present, which is the
            // precondition Lookup checks.
            DestHasSubscription = true;
        }

        /// <summary>
        /// True if this object has valid subscription info, otherwise false.
        /// </summary>
        public bool DestHasSubscription
        {
            get { return destHasSubscription; }
            private set { destHasSubscription = value; }
        }

        /// <summary>
        /// Lookup the loaded subscription in the supplied <see cref="AudioSourceLookup"/>.
        /// </summary>
        /// <param name="pr">Lookup to find subscription objects in.</param>
        /// <returns>
        ///     Subscription audio source, or <c>null</c> if there is no such source in
        ///     the supplied lookup.
        /// </returns>
        public IDanteAudioSource Lookup(AudioSourceLookup pr)
        {
            // Without a complete subscription the lookup is skipped and nothing is traced.
            if (!DestHasSubscription) return null;

            var source = pr.Lookup(subscriptionDeviceName, subscriptionChannelName);
            
            // A missing source is only traced at Information level, since the subscribed device
            // may not have been discovered yet.
            if (source == null)
            {
                traceSource.TraceEvent(TsEventType.Information, 0, "{0} no Dante audio source known for {1}.{2}.",
                    LogPrefix, subscriptionDeviceName, subscriptionChannelName);
            }
            return source;
        }
    }
}
