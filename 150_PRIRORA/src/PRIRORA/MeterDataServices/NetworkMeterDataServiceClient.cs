using PRIRORA.NetworkConnectedClientManagerLib;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using System;
using System.Diagnostics;

namespace PRIRORA.MeterDataServices
{
    /// <summary>
    /// Services which use TCP/IP to send their data (not the "manager" services) should extend this class. This class primarily handles all of the resubscription/reconnection of network
    /// meter data clients when necessary.
    /// </summary>
    /// @typeparam TService The network service whose client we are abstracting. For instance, we're currently having @TService be @IRawMeterDataService and @IMeterDataForwarderService,
    /// since these two services are what we will use to send network meter data.
    public abstract class NetworkMeterDataServiceClient<TService> : MeterDataServiceClient<TService> where TService : class, IMeterEndpointService
    {
        /// <summary>
        /// Holds the endpoint last registered with the service; null means not subscribed. Guarded
        /// by subscribedEndpointLock.
        /// </summary>
        private string subscribedEndpoint;
        private readonly object subscribedEndpointLock = new object();

        /// <summary>
        /// This event will be raised when/if my host's IP address changes due to me moving to a new meter data forwarder or if my host changes its main IP address.
        /// </summary>
        public event EventHandler<MeterDataServiceEndpointHostEventArgs> ServiceHostIpChanged;

        /// <summary>
        /// Constructs a subclass of the MeterDataServiceClient whose service is one of our network meter data services (@IRawMeterDataService or @IMeterDataForwarderService).
        /// </summary>
        protected NetworkMeterDataServiceClient(ConnectedSimplexManagedClient<TService> managedClient) : base(managedClient)
        {
        }

        /// <summary>
        /// A helper to build our meter data endpoint (this is here so that we build the meter data endpoint just once when subscribing for meter data (see lock below).
        /// </summary>
        /// <returns>Meter data subscription endpoint string</returns>
        private string BuildMeterDataEndPoint()
        {
            return BuildMeterDataSubscriptionEndpoint();
        }

        protected override void SubscribeForMeterData()
        {
            base.SubscribeForMeterData();

            // Built outside the lock and only once, so the compare, the store and the service call
            // all use the same value.
            var endpoint = BuildMeterDataEndPoint();

            lock (subscribedEndpointLock)
            {
                // If we're getting an extra call to subscribe (i.e. the ip/port where we'd like to subscribe for data changed without ever unsubscribing first)...we need to unsubscribe.
                if (subscribedEndpoint != null && subscribedEndpoint != endpoint)
                {
                    Trace.TraceEvent(TraceEventType.Information, 0, "Attempted to subscribe for meter data, but we've already subscribed with the endpoint " + subscribedEndpoint + ", so unsubscribing this endpoint.");
                    // This also stops the renew timer that the base subscribe just started, so it
                    // is started again for the new endpoint.
                    UnsubscribeForMeterData();
                    base.SubscribeForMeterData();
                }

                if (endpoint == null)
                {
                    Trace.TraceEvent(TraceEventType.Warning, 0, "SubscribeForMeterData: Could not build an endpoint for service client.");
                    // The old endpoint stays recorded if it was unchanged, and nothing is sent to
                    // the service.
                    return;
                }

                subscribedEndpoint = endpoint;
            }

            // The call is made outside the lock so a slow or failing service call does not block
            // renew or unsubscribe.
            ServiceAccessor.AccessService(service => service.SubscribeForMeterData(endpoint));
        }

        protected override void RenewSubscription()
        {
            string endpoint;

            lock (subscribedEndpointLock)
            {
                // Renewal only re-sends the recorded endpoint and never rebuilds it; an IP change
                // is handled through ResubscribeForMeterData instead.
                if (subscribedEndpoint == null)
                {
                    Trace.TraceEvent(TraceEventType.Warning, 0, "SubscribeForMeterData: Could not renew subscription as we haven't subscribed (or have unsubscribed).");
                    return;
                }
                endpoint = subscribedEndpoint;
            }

            ServiceAccessor.AccessService(service => service.SubscribeForMeterData(endpoint));
        }

        protected override void HandleConnectionStateChanged(ConnectionStateChangedEventArgs e)
        {
            base.HandleConnectionStateChanged(e);
            // Raised on every connection state change, both up and down, after the subscribe
            // attempt.
            ServiceHostIpChanged?.Invoke(this, new MeterDataServiceEndpointHostEventArgs(GetServiceEndpointIp()));
        }

        protected override void UnsubscribeForMeterData()
        {
            base.UnsubscribeForMeterData();

            string endpoint;

            lock (subscribedEndpointLock)
            {
                // If we never subscribed for meter data, warn that we can't unsubscribe and return.
                if (subscribedEndpoint == null)
                {
                    Trace.TraceEvent(TraceEventType.Warning, 0, "UnsubscribeForMeterData: Could not unsubscribe: subscribed endpoint is null.");
                    return;
                }

                // We subscribed for meter data, so copy the endpoint so we can unsubscribe (now that we're out of the lock, we can still access the correct endpoint from this copy).
                endpoint = subscribedEndpoint;
                // This clients no longer has an endpoint (because we're no longer subscribed for meter data).
                subscribedEndpoint = null;
            }

            ServiceAccessor.AccessService(service => service.UnsubscribeForMeterData(endpoint));
        }
    }
}
