/*
 * Base class for clients that hold a meter data subscription with a service reached through a
 * managed connection. The constructor hooks the connection's events: becoming connected triggers
 * SubscribeForMeterData, and an imminent disconnect triggers UnsubscribeForMeterData. Subscribing
 * starts a 30-second timer whose ticks call the subclass's RenewSubscription, and unsubscribing
 * stops it, so overrides must call the base versions to keep the timer in step. Timer ticks run on
 * pool threads, so renewals can overlap other subscription calls.
 */
using PRIRORA.ConnectivityDiscoveryLib;
using PRIRORA.NetworkConnectedClientManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using System;
using System.Diagnostics;
using System.Net;
using System.Timers;
using PRIRORA.UtilsLib;

namespace PRIRORA.MeterDataServices
{
    public abstract class MeterDataServiceClient<TService> where TService : class, IMeterEndpointService
    {
        protected abstract SeverityTraceSource Trace { get; }

        /// <summary>
        /// 30000 ms is half of Constants.EndpointSubscriptionTimeoutMilliseconds (60000), so two
        /// renewals fall within each timeout window and one failed tick does not let the
        /// subscription lapse.
        /// </summary>
        private readonly System.Timers.Timer renewSubscriptionTimer;
        private readonly ConnectedSimplexManagedClient<TService> managedClient;

        private IAccessesService<TService> serviceAccessor;

        protected MeterDataServiceClient(ConnectedSimplexManagedClient<TService> managedClient)
        {
            // Set a timer to renew our meter data subscription every 30 seconds. This is used so that
            // if clients crash the service doesn't keep calling their client callback.
            renewSubscriptionTimer = new System.Timers.Timer(30000);
            renewSubscriptionTimer.Elapsed += RenewSubscriptionTimerCallback;

            // We should always have a valid managed client.
            PriroraAssert.Assert(managedClient != null, "managedClient is null");
            this.managedClient = managedClient;

            // Created before the event handlers are attached, because those handlers lead into
            // subclass subscribe code that calls through ServiceAccessor.
            ServiceAccessor = new ManagedClientServiceAccessor<TService>(ManagedClient);
            ManagedClient.PrepareForDisconnect += PrepareForDisconnectHandler;
            ManagedClient.ConnectionStateHasChanged += ConnectionStateHasChangedHandler;
        }

        protected ConnectedSimplexManagedClient<TService> ManagedClient => managedClient;

        /// <summary>
        /// Settable, so a subclass can route its service calls through a different accessor.
        /// </summary>
        protected IAccessesService<TService> ServiceAccessor { get => serviceAccessor; set => serviceAccessor = value; }

        public bool IsConnected => ManagedClient.Connected();
        public bool ConnectionStarted => ManagedClient.ConnectionStarted;

        protected virtual void SubscribeForMeterData()
        {
            renewSubscriptionTimer.Start();
        }

        /// <summary>
        /// Runs on a timer thread. Any exception from the renewal is traced as an error here, so
        /// the tick ends normally and the timer keeps firing.
        /// </summary>
        private void RenewSubscriptionTimerCallback(object ignoreThis, ElapsedEventArgs ignoreThisToo)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("MeterDataServiceClient renew subscription timer callback");
                RenewSubscription();
            }
            catch (Exception e)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, e.ToString());
            }
            finally
            {
                // Cleared in finally so the pooled thread does not keep this debug name after the
                // tick.
                ThreadManager.ClearDebugName();
            }
        }

        protected abstract void RenewSubscription();

        private void ConnectionStateHasChangedHandler(object ignoreThis, ConnectionStateChangedEventArgs e)
        {
            HandleConnectionStateChanged(e);
        }

        /// <summary>
        /// Only a change to connected acts here; losing the connection does not stop the timer,
        /// because unsubscribing is tied to PrepareForDisconnect instead.
        /// </summary>
        protected virtual void HandleConnectionStateChanged(ConnectionStateChangedEventArgs e)
        {
            Trace.TraceEvent(TraceEventType.Information, 0, $"Connection state changed to {e.Connected}");

            if (e.Connected)
            {
                SubscribeForMeterData();
            }
        }

        /// <summary>
        /// Protected so subclasses can register it for host IP changes. The new address in args is
        /// ignored, because the endpoint is rebuilt during resubscription.
        /// </summary>
        protected void IpAddressChangedHandler(object sender, IpAddressChangeEventArgs args)
        {
            ResubscribeForMeterData();
        }

        private void PrepareForDisconnectHandler(object ignoreThis, EventArgs ignoreThisToo)
        {
            UnsubscribeForMeterData();
        }

        /// <summary>
        /// Checks ConnectionStarted rather than Connected, so a connection that was started but is
        /// not yet up is also left alone.
        /// </summary>
        public void ConnectToServiceIfNotConnected()
        {
            if (!ManagedClient.ConnectionStarted)
            {
                ManagedClient.StartConnecting();
            }
            else
            {
                Trace.TraceEvent(TraceEventType.Information, 0, "Not attempting to connect to service as we're already connected.");
            }
        }

        public void DisconnectFromService()
        {
            ManagedClient.StopConnecting();
        }

        protected virtual void UnsubscribeForMeterData()
        {
            renewSubscriptionTimer.Stop();
        }

        private void ResubscribeForMeterData()
        {
            // Unsubscribing first releases the old endpoint and stops the timer; the subscribe
            // then starts the timer again for the new endpoint.
            UnsubscribeForMeterData();
            SubscribeForMeterData();
        }

        /// <summary>
        /// Builds the endpoint string (our main IP address and the meter destination UDP port of this component type) with which this client subscribes for meter data.
        /// </summary>
        /// <returns>Service subscription endpoint string or @null if we cannot subscribe for data</returns>
        protected virtual string BuildMeterDataSubscriptionEndpoint()
        {
            var meterDestPortForThisComponentType = MeterDestinations.GetMeterDestUdpPort(NetworkComponentTypeHelper.ToComponentType(NetworkDatabase.Instance.ComponentType));
            var currentIpAddress = Singleton<HostNetworkInfo>.Instance.GetMainIpAddress();
            return currentIpAddress == null ? null : BuildEndpointFromIpAndPort(currentIpAddress, meterDestPortForThisComponentType.ToString());
        }

        /// <summary>
        /// Builds an ip:port endpoint string from the given IP address and port.
        /// </summary>
        protected string BuildEndpointFromIpAndPort(string ipAddress, string port)
        {
            return ipAddress + ":" + port;
        }

        public IPAddress GetServiceEndpointIp()
        {
            return ManagedClient.GetServiceEndpointIp();
        }

        public virtual void Show(string preamble)
        {
            // The timer's Enabled flag serves as the subscribed indicator, since in this class
            // only subscribe starts the timer and only unsubscribe stops it.
            Console.WriteLine($"{preamble}Connect Timer Running (subscribed): {renewSubscriptionTimer.Enabled}");
            Console.WriteLine($"{preamble}ConnectedManagedClient:");
            if (ManagedClient == null)
            {
                Console.WriteLine($"{preamble}  Managed Client is NULL!");
            }
            else
            {
                ManagedClient.Show(preamble + "  ");
            }
        }
    }
}
