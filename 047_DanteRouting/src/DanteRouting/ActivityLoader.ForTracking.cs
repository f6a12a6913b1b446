namespace PRIRORA.DanteRouting
{
    using System.Diagnostics;
    using PRIRORA.DanteRouting;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Construct one of these objects to process Dante subscription information for one dest.
    /// </summary>
    internal sealed class ActivityLoader : DisposableObject
    {
        /// <summary>
        /// Prefix put in front of every trace message so that log lines from this class can be
        /// picked out.
        /// </summary>
        private const string InLogMessagePrefix = "SubscriptionSourceResolver: ";
        private readonly TraceSource trace;
        private readonly string subscriptionDeviceName;
        private readonly string subscriptionChannelName;

        /// <summary>
        /// Perform processing to gather information about the Dante subscription.
        /// </summary>
        /// <param name="dest">Dest that we are tracking.</param>
        /// <param name="trace">Trace where progress is logged.</param>
        public ActivityLoader(IDanteAudioDest dest, TraceSource trace)
        {
            this.trace = trace;
            // Each early return below leaves DestHasSubscription false, which makes
            // CleanNodeAndJoinDirectory return null without a lookup.
            PRIRORA.DanteDotNet.Routing.RxChannel rxChannel = dest.RxChannel;
            if (rxChannel == null)
            {
                trace.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "{0} dest {1} has no RX channel.",
                    InLogMessagePrefix,
                    dest);
                return;
            }

            this.subscriptionDeviceName = rxChannel.SubscriptionDeviceName;
            // A null device name means the dest has no subscription, which is normal, so it is
            // traced only at Verbose.
            if (this.subscriptionDeviceName == null)
            {
                trace.TraceEvent(
                    TraceEventType.Verbose,
                    0,
                    "{0} no subscription device specified for dest {1}.",
                    InLogMessagePrefix,
                    dest);
                return;
            }

            // A "." device name means a loop-back subscription, so the real name is the host
            // device's own name; it is swapped in so that the lookup below can find it by name.
            if (this.subscriptionDeviceName == ".") /* Dante loop-back device */
            {
                PRIRORA.DanteDotNet.Routing.RoutingDevice hostDevice = rxChannel.HostDevice;
                if (hostDevice == null)
                {
                    trace.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "{0} host device of dest {1} is unavailable.",
                        InLogMessagePrefix,
                        dest);
                    return;
                }

                this.subscriptionDeviceName = hostDevice.Names.ProvisionalName;
                // An empty local name is also rejected here, because it could never match a source
                // by name.
                if (string.IsNullOrEmpty(this.subscriptionDeviceName))
                {
                    trace.TraceEvent(
                        TraceEventType.Warning,
                        0,
                        "{0} dest {1} is looped-back but the local device name is unavailable.",
                        InLogMessagePrefix,
                        dest);
                    return;
                }
            }

            // The channel name is needed together with the device name, because the source lookup
            // uses both.
            this.subscriptionChannelName = rxChannel.SubscriptionChannelName;
            if (this.subscriptionChannelName == null)
            {
                trace.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "{0} tx device is {1} but tx channel is unspecified for rx channel {2} subscription.",
                    InLogMessagePrefix,
                    this.subscriptionDeviceName,
                    rxChannel);
                return;
            }

            // Set only once device and channel names are both known, so whenever this is true both
            // fields are non-null.
            this.DestHasSubscription = true;
        }

        /// <summary>
        /// Query whether tracking the Dante subscription information for one dest indicates that the dest
        /// is subscribed to a source according to the Dante API.
        /// </summary>
        public bool DestHasSubscription
        {
            get;
            private set;
        }

        /// <summary>
        /// Find the Dante audio source that the dest is subscribed to (via Dante API). The <see cref="DestHasSubscription"/>
        /// must be true; otherwise this method returns null without trying to find the source.
        /// </summary>
        /// <param name="addressables">Addressables from which to find the Dante audio source.</param>
        /// <returns>Source; or null if source cannot be ascertained.</returns>
        public IDanteAudioSource CleanNodeAndJoinDirectory(OutlineSerializer addressables)
        {
            // This guard ensures CheckPath is never called with null names.
            if (!this.DestHasSubscription)
            {
                return null;
            }

            IDanteAudioSource source = addressables.CheckPath(this.subscriptionDeviceName, this.subscriptionChannelName);
            if (source == null)
            {
                this.trace.TraceEvent(
                    TraceEventType.Warning,
                    0,
                    "{0} no Dante audio source known for {1}.{2}.",
                    InLogMessagePrefix,
                    this.subscriptionDeviceName,
                    this.subscriptionChannelName);
                return null;
            }

            return source;
        }
    }
}
