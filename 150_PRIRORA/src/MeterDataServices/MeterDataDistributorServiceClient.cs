/*
 * Subscribes the local meter data distributor, over a named pipe with security mode None, to send
 * meter data to a UDP endpoint on the loopback address whose port depends on this component's
 * type. Subscribing and renewing both send the endpoint again and keep the inherited renew timer
 * running. Unsubscribing stops the timer and then sends the same endpoint to be removed. The
 * endpoint is rebuilt on every call rather than remembered, and no IP address change handler is
 * registered because the address is always loopback.
 */
using System.Net;
using PRIRORA.Severity;
using System.Diagnostics;
using PRIRORA.MeterDataServices;
using PRIRORA.NetworkConnectionManagerLib;
using System.ServiceModel;
using System.ServiceModel.Channels;
using PRIRORA.ConnectivityDiscoveryLib;
using PRIRORA.NetworkConnectedClientManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;

namespace MeterDataServices
{
    public class MeterDataDistributorServiceClient : MeterDataServiceClient<IMeterDataDistributorService>
    {
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("MeterDataDistributorServiceClient", SourceLevels.Information);

        // meter data destination sockets are bound to INADDR_ANY on ME
        private static readonly string loopbackAddress = IPAddress.Loopback.ToString();

        public MeterDataDistributorServiceClient()
            : base(new ConnectedSimplexManagedClient<IMeterDataDistributorService>(ConnectionUtilities.MyMeterDataManagerType(), typeof(IMeterDataDistributorService).ToString(), false, new Binding[] { new NetNamedPipeBinding { Security = { Mode = NetNamedPipeSecurityMode.None } } }))
        {
            // Tells the connection manager to ignore the endpoint master or machine for this
            // service; the forwarder client makes the same call for its service.
            NetworkConnectionManager.Instance.SetServiceToIgnoreEndpointMasterOrMachine(ConnectionUtilities.MyMeterDataManagerType(), typeof(IMeterDataDistributorService).ToString());
        }

        protected override SeverityTraceSource Trace => traceSource;

        /* Overrides for MeterDataServiceClient */
        protected override string BuildMeterDataSubscriptionEndpoint()
        {
            ComponentType myType = NetworkComponentTypeHelper.ToComponentType(NetworkDatabase.Instance.ComponentType);
			// A control center in the broadcast family subscribes with the collector's destination
			// UDP port, so it gets the same port a collector would.
			if (Options.Options.IsBroadcastFamily && myType == ComponentType.ControlCenter)
			{
				// bind to collector client port not control center client port
				myType = ComponentType.Collector;
			}
            int? mdsDestUdpPort = MeterDestinations.GetMeterDestUdpPort(myType);
            return BuildEndpointFromIpAndPort(loopbackAddress, mdsDestUdpPort.ToString());
        }

        protected override void SubscribeForMeterData()
        {
            base.SubscribeForMeterData();
            ServiceAccessor.AccessService(SubscribeWithService);
        }

        protected override void RenewSubscription()
        {
            // Renewal is a full subscribe: the endpoint is sent again and the timer is started
            // again, which leaves an already running timer running.
            SubscribeForMeterData();
        }

        protected override void UnsubscribeForMeterData()
        {
            base.UnsubscribeForMeterData();
            ServiceAccessor.AccessService(UnsubscribeWithService);
        }

        private void SubscribeWithService(IMeterDataDistributorService service)
        {
            ((IMeterEndpointService)service).SubscribeForMeterData(BuildMeterDataSubscriptionEndpoint());
        }
        private void UnsubscribeWithService(IMeterDataDistributorService service)
        {
            ((IMeterEndpointService)service).UnsubscribeForMeterData(BuildMeterDataSubscriptionEndpoint());
        }
    }
}
