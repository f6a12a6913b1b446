/*
 * Shared lifecycle for clients that ask a meter data service to send data to an endpoint on this
 * host. Events from the managed client drive it: a connect subscribes and starts a timer, and the
 * prepare-for-disconnect event unsubscribes and stops it. Each timer tick calls the subclass's
 * RenewSubscription so the subscription is refreshed before it times out. For subclasses that
 * register the handler, an IP address change unsubscribes and then subscribes again. Subclasses
 * decide what is sent to the service; the base only runs the timer.
 */
using System;
using System.Net;
using PRIRORA.Severity;
using System.Diagnostics;
using System.Timers;
using PRIRORA.NetworkUtils;
using PRIRORA.MeterDataServices;
using PRIRORA.NetworkConnectedClientManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.ConnectivityDiscoveryLib;
using PRIRORA.UtilsLib;
using Timer = System.Timers.Timer;

namespace MeterDataServices
{
    public abstract class MeterDataServiceClient<TService> where TService : class, IMeterEndpointService
    {
        /// <summary>
        /// The timer ticks every 30000 ms, half the 60000 ms subscription timeout, so one renewal
        /// falls inside each timeout period. System.Timers.Timer repeats by default and raises
        /// Elapsed on a thread pool thread.
        /// </summary>
        private readonly Timer renewTimer = new Timer(Constants.EndpointSubscriptionTimeoutMilliseconds / 2);
        private readonly ConnectedSimplexManagedClient<TService> client;
        private IAccessesService<TService> serviceAccessor;

        protected abstract SeverityTraceSource Trace { get; }

        protected abstract void RenewSubscription();

        protected MeterDataServiceClient(ConnectedSimplexManagedClient<TService> managedClient)
        {
            PriroraAssert.Assert(managedClient != null, "managedClient is null");
            client = managedClient;
            ServiceAccessor = new ManagedClientServiceAccessor<TService>(ManagedClient);

            ManagedClient.PrepareForDisconnect += OnPrepareForDisconnect;
            ManagedClient.ConnectionStateHasChanged += OnConnectionStateHasChanged;
            renewTimer.Elapsed += OnRenewTimerElapsed;
        }

        protected ConnectedSimplexManagedClient<TService> ManagedClient => client;

        protected IAccessesService<TService> ServiceAccessor
        {
            get => serviceAccessor;
            set => serviceAccessor = value;
        }

        public bool IsConnected => ManagedClient.Connected();

        public bool ConnectionStarted => ManagedClient.ConnectionStarted;

        protected virtual void SubscribeForMeterData()
        {
            renewTimer.Start();
        }

        protected virtual void UnsubscribeForMeterData()
        {
            renewTimer.Stop();
        }

        private void OnRenewTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // An exception from a renewal is traced as an error and the timer keeps ticking. The
            // debug name set for this thread is cleared either way.
            try
            {
                ThreadManager.AddAndSetDebugName("MeterDataServiceClient renew subscription timer callback");
                RenewSubscription();
            }
            catch (Exception exception)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, exception.ToString());
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        private void OnConnectionStateHasChanged(object sender, ConnectionStateChangedEventArgs e)
        {
            HandleConnectionStateChanged(e);
        }

        protected virtual void HandleConnectionStateChanged(ConnectionStateChangedEventArgs e)
        {
            Trace.TraceEvent(TraceEventType.Information, 0, $"Connection state changed to {e.Connected}");
            // Only a connect subscribes here; unsubscribing on disconnect is handled through
            // PrepareForDisconnect.
            if (e.Connected)
            {
                SubscribeForMeterData();
            }
        }

        protected void IpAddressChangedHandler(object sender, IpAddressChangeEventArgs args)
        {
            Resubscribe();
        }

        private void OnPrepareForDisconnect(object sender, EventArgs e)
        {
            UnsubscribeForMeterData();
        }

        public void ConnectToServiceIfNotConnected()
        {
            // This checks only whether connecting has started, not whether the connection is up,
            // so a client that is still connecting is left alone.
            if (!ManagedClient.ConnectionStarted)
            {
                ManagedClient.StartConnecting();
            }
            else
            {
                Trace.TraceEvent(TraceEventType.Information, 0,
                                         "Not attempting to connect to service as we're already connected.");
            }
        }

        public void DisconnectFromService()
        {
            ManagedClient.StopConnecting();
        }

        private void Resubscribe()
        {
            // Unsubscribing first stops the timer and, in subclasses that track it, drops the old
            // endpoint, so the subscribe that follows builds and registers the current address.
            UnsubscribeForMeterData();
            SubscribeForMeterData();
        }

        protected virtual string BuildMeterDataSubscriptionEndpoint()
        {
            var destUdpPort = MeterDestinations.GetMeterDestUdpPort(NetworkComponentTypeHelper.ToComponentType(NetworkDatabase.Instance.ComponentType));
            var ipAddress = Singleton<HostNetworkInfo>.Instance.GetMainIpAddress();
            // With no main IP address yet the result is null, which the network subclass logs as a
            // warning and then skips subscribing.
            if (ipAddress == null)
            {
                return null;
            }
            return BuildEndpointFromIpAndPort(ipAddress, destUdpPort.ToString());
        }

        protected string BuildEndpointFromIpAndPort(string ipAddress, string port)
        {
            // Example: a host address with port 5000 gives "address:5000".
            return (string.Concat(ipAddress, ":", port));
        }

        public IPAddress GetServiceEndpointIp()
        {
            return ManagedClient.GetServiceEndpointIp();
        }
    }
}
