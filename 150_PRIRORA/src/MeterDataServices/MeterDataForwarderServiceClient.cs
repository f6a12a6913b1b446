/*
 * Client for the meter data forwarder service over TCP with security mode None. Its subscription
 * endpoint is this host's main IP address with the UDP port for this component's type, built by
 * the base class. Registering for IP address changes makes each change unsubscribe the old
 * endpoint and subscribe the new one.
 */
using PRIRORA.Severity;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using PRIRORA.MeterDataServices;
using PRIRORA.NetworkConnectedClientManagerLib;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.UtilsLib;

namespace MeterDataServices
{
    public class MeterDataForwarderServiceClient : NetworkMeterDataServiceClient<IMeterDataForwarderService>
    {
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("MeterDataForwarderServiceClient", SourceLevels.Information);

        public MeterDataForwarderServiceClient()
            : base(new ConnectedSimplexManagedClient<IMeterDataForwarderService>(ConnectionUtilities.MyMeterDataManagerType(), typeof(IMeterDataForwarderService).ToString(), false, new Binding[] { new NetTcpBinding { Security = { Mode = SecurityMode.None } } }))
        {
            NetworkConnectionManager.Instance.SetServiceToIgnoreEndpointMasterOrMachine(ConnectionUtilities.MyMeterDataManagerType(), typeof(IMeterDataForwarderService).ToString());

            string mainIpAddress;
            // The current address returned here is discarded; only the registration of the change
            // handler is used.
            Singleton<HostNetworkInfo>.Instance.RegisterAndGetCurrentIpAddress(
                    IpAddressChangedHandler, out mainIpAddress);
        }

        protected override SeverityTraceSource Trace => traceSource;
    }
}
