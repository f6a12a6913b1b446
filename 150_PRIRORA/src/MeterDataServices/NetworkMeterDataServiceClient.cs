/*
 * Adds endpoint tracking to the meter data client, so subscribe, renew and unsubscribe all refer
 * to one recorded endpoint guarded by a lock. Subscribing with a new address first unsubscribes
 * the old one, renewal resends only the recorded endpoint, and unsubscribing clears the record
 * before telling the service. Service calls are made outside the lock, except the nested
 * unsubscribe. Each connection state change also raises ServiceHostIpChanged with the service's
 * current IP address.
 */
using System;
using PRIRORA.Severity;
using System.Diagnostics;
using PRIRORA.MeterDataServices;
using PRIRORA.NetworkConnectedClientManagerLib;
using PRIRORA.NetworkUtils;
using PRIRORA.UtilsLib;

namespace MeterDataServices
{
    public abstract class NetworkMeterDataServiceClient<TService> : MeterDataServiceClient<TService>
        where
            TService : class, IMeterEndpointService
    {
        //this is to keep the subscribe/unsubscribe logic separate;
        //suppose we change our IP address and subscribe on the new one; if the old callback is still invoked and it unsubscribes
        //it could break the already subscribed to endpoint
        private string subscribedEndpoint = null;
        private readonly object endpointLock = new object();

        public event EventHandler<MeterDataServiceEndpointHostEventArgs> ServiceHostIpChanged;

        protected NetworkMeterDataServiceClient(ConnectedSimplexManagedClient<TService> managedClient)
            : base(managedClient)
        {
        }

        private string GetMeterDataSubscriptionEndpoint()
        {
            return BuildMeterDataSubscriptionEndpoint();
        }

        protected override void SubscribeForMeterData()
        {
            base.SubscribeForMeterData();
            string newEndpoint = GetMeterDataSubscriptionEndpoint();
            lock (endpointLock)
            {
                // Example: the client is subscribed on endpoint A and the IP address changes to B.
                // A is unsubscribed, which stops the timer and clears the field, and then the
                // timer is started again before B is recorded. A null new endpoint also differs
                // from A, so A is dropped in that case too. Monitor locks are reentrant, so the
                // nested UnsubscribeForMeterData can take endpointLock again on this thread.
                if (subscribedEndpoint != null && subscribedEndpoint != newEndpoint)
                {
                    Trace.TraceEvent(TraceEventType.Information, 0, "Attempted to subscribe for meter data, but we've already subscribed with the endpoint " + subscribedEndpoint + ", so unsubscribing this endpoint.");
                    UnsubscribeForMeterData();
                    base.SubscribeForMeterData();
                }

                // With no endpoint nothing is recorded or sent, but the timer stays running, and
                // each tick then only logs that there is nothing to renew.
                if (newEndpoint == null)
                {
                    Trace.TraceEvent(TraceEventType.Warning, 0, "SubscribeForMeterData: Could not build an endpoint for service client.");
                    return;
                }
                subscribedEndpoint = newEndpoint;
            }

            // Subscribing again with the same endpoint just resends it, which acts as a renewal.
            ServiceAccessor.AccessService(service => service.SubscribeForMeterData(newEndpoint));
        }

        protected override void RenewSubscription()
        {
            string endpointToRenew;
            lock (endpointLock)
            {
                if (subscribedEndpoint == null)
                {
                    Trace.TraceEvent(TraceEventType.Warning, 0, "SubscribeForMeterData: Could not renew subscription as we haven't subscribed (or have unsubscribed).");
                    return;
                }
                // The endpoint is copied under the lock so a concurrent unsubscribe cannot clear
                // it before the service call.
                endpointToRenew = subscribedEndpoint;
            }
            ServiceAccessor.AccessService(service => service.SubscribeForMeterData(endpointToRenew));
        }

        protected override void HandleConnectionStateChanged(ConnectionStateChangedEventArgs e)
        {
            base.HandleConnectionStateChanged(e);
            // This event is raised on disconnect as well as on connect, after the base has
            // subscribed when connected.
            ServiceHostIpChanged?.Invoke(this, new MeterDataServiceEndpointHostEventArgs(GetServiceEndpointIp()));
        }

        protected override void UnsubscribeForMeterData()
        {
            string endpointToUnsubscribe;
            // The timer is stopped before the check, so it stays stopped even when nothing was
            // subscribed.
            base.UnsubscribeForMeterData();
            lock (endpointLock)
            {
                if (subscribedEndpoint == null)
                {
                    Trace.TraceEvent(TraceEventType.Warning, 0, "UnsubscribeForMeterData: Could not unsubscribe: subscribed endpoint is null.");
                    return;
                }
                endpointToUnsubscribe = subscribedEndpoint;
                subscribedEndpoint = null;
            }

            ServiceAccessor.AccessService(service => service.UnsubscribeForMeterData(endpointToUnsubscribe));
        }
    }
}
