/*
 * Client for the raw meter data service over TCP with security mode None, subscribing this host's
 * main IP address with the UDP port for its component type. It registers for IP address changes,
 * so each change moves the subscription to the new address. Unlike the forwarder client, it does
 * not ask the connection manager to ignore the endpoint master or machine.
 */
using PRIRORA.Severity;
using System.Diagnostics;
using PRIRORA.MeterDataServices;
using PRIRORA.NetworkConnectionManagerLib;
using System.ServiceModel;
using System.ServiceModel.Channels;
using PRIRORA.NetworkConnectedClientManagerLib;
using PRIRORA.NetworkUtils;
using PRIRORA.UtilsLib;

namespace MeterDataServices
{
    public class RawMeterDataServiceClient : NetworkMeterDataServiceClient<IRawMeterDataService>
    {
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("RawMeterDataServiceClient", SourceLevels.Information);

        public RawMeterDataServiceClient()
            : base(new ConnectedSimplexManagedClient<IRawMeterDataService>(ConnectionUtilities.MyMeterDataManagerType(), typeof(IRawMeterDataService).ToString(), false, new Binding[] { new NetTcpBinding
            { Security = { Mode = SecurityMode.None } } }))
        {
            string mainIpAddress;
            Singleton<HostNetworkInfo>.Instance.RegisterAndGetCurrentIpAddress(
                    IpAddressChangedHandler, out mainIpAddress);
        }

        protected override SeverityTraceSource Trace => traceSource;
    }
}
