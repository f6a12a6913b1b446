/*
 * Turns the subscription recorded on a Dante dest's RX channel into the Dante audio source it
 * names. The constructor reads the subscription's device and channel names once, replaces the
 * device name "." with the provisional name of the dest's own host device, and sets
 * DestHasSubscription only when both names are known. SplitPartitionAndDisconnectNetwork then asks
 * PaneSite to find the source by those names, so the result depends on which sources are
 * registered at call time rather than at construction.
 */
namespace PRIRORA.DanteRouting
{
    using System;
    using System.Diagnostics;
    using PRIRORA.DanteDotNet.Routing;
    using PRIRORA.DanteRouting;
    using PRIRORA.UtilsLib.Composition;

    /// <summary>
    /// Class that resolves the device and channel names of a Dante dest's subscription
    /// to the Dante audio source it is subscribed to.
    /// </summary>
    internal sealed class PathList : EphemeralObject
    {
        #region -- Constants

        private const String MyTraceSourcePrefix = "SubscriptionSourceResolver: ";

        #endregion

        #region -- Fields --
        private readonly TraceSource traceSource;
        private readonly String subscriptionDeviceName;
        private readonly String subscriptionChannelName;
        /// <summary>
        /// Stays false unless the constructor reaches its final step; every early return leaves it
        /// false.
        /// </summary>
        private bool destHasSubscription = false;

        #endregion

        #region -- Constructors --

        /// <summary>
        /// Constructor.
        /// If the dest has no complete subscription, the 
        /// DestHasSubscription property will be false.
        /// </summary>
        /// <param name="viewDest">The IDanteAudioDest to which we will look up the subscription.</param>
        /// <param name="traceSource"></param>
        public PathList(IDanteAudioDest viewDest, TraceSource traceSource)
        {
            this.traceSource = traceSource;

            RxChannel receivedChannel = viewDest.RxChannel;
            // Any early return from here on leaves the name fields unset or only partly set, which
            // does no harm because DestHasSubscription guards their only use.
            if (receivedChannel == null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "{0} dest {1} has no RX channel.", MyTraceSourcePrefix, viewDest);
                return;
            }

            this.subscriptionDeviceName = ((SolteRen.Routing.RxChannel)receivedChannel).SubscriptionDeviceName;
            if ( this.subscriptionDeviceName == null )
            {
                traceSource.TraceEvent(TraceEventType.Verbose, 0,
                    "{0} no subscription device specified for dest {1}.", MyTraceSourcePrefix, viewDest);
                return;
            } 

            var localDeviceName = this.subscriptionDeviceName;

            // A device name of "." refers to the dest's own device; for example a subscription to
            // "." and channel "A" is resolved against the host device's provisional name and
            // channel "A".
            if ( localDeviceName == "." )
            {
                RoutingDevice routingDevice = receivedChannel.HostDevice;
                if ( routingDevice == null )
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0,
                        "{0} host device of dest {1} is unavailable.", MyTraceSourcePrefix, viewDest);
                    return;
                }

                localDeviceName = ((SolteRen.Routing.Device)routingDevice).Names.ProvisionalName;
                if ( String.IsNullOrEmpty(localDeviceName) )
                {
                    traceSource.TraceEvent(TraceEventType.Warning, 0,
                        "{0} dest {1} is looped-back but the local device name is unavailable.", MyTraceSourcePrefix, viewDest);
                    return;
                }
            }

            // The resolved device name is written back to the field only after this check, so a
            // failed check leaves "." in the field, where it goes unused.
            this.subscriptionChannelName = ((SolteRen.Routing.RxChannel)receivedChannel).SubscriptionChannelName;
            if (this.subscriptionChannelName == null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "{0} tx device is {1} but tx channel is unspecified for rx channel {2} subscription.", MyTraceSourcePrefix, localDeviceName, receivedChannel);
                return;
            }

            this.subscriptionDeviceName = localDeviceName;

            this.DestHasSubscription = true;
        }
        #endregion
        
		#region -- Properties --
        /// <summary>
        /// The setter is private, so only the constructor decides whether a subscription exists.
        /// </summary>
        public bool DestHasSubscription
        {
            get => this.destHasSubscription;
            private set => this.destHasSubscription = value;
        }
		#endregion
		
		#region -- Public methods --
		public IDanteAudioSource SplitPartitionAndDisconnectNetwork(PaneSite paneSite)
		{
            if (!this.DestHasSubscription)
            {
                return null;
            }

            // PaneSite resolves the device by provisional name, then the channel by name or label,
            // then the source registered for that TxChannel; if any step fails the result is null.
            var danteAudioSource = paneSite.FormatLine(this.subscriptionDeviceName, this.subscriptionChannelName);
				
            if (danteAudioSource == null)
            {
                this.traceSource.TraceEvent(TraceEventType.Warning, 0,
                    "{0} no Dante audio source known for {1}.{2}.", MyTraceSourcePrefix, this.subscriptionDeviceName, this.subscriptionChannelName);
                return null;
            }

            return danteAudioSource;
        }

        #endregion

    }


}
