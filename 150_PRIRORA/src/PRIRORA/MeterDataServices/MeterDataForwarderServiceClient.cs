using PRIRORA.NetworkConnectedClientManagerLib;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using System.Diagnostics;
using System.ServiceModel;
using PRIRORA.UtilsLib;

namespace PRIRORA.MeterDataServices
{
    /// <summary>
    /// Client of the meter data forwarder over TCP. Subscription bookkeeping and resubscription
    /// live in NetworkMeterDataServiceClient; this class only picks the service, binding and trace
    /// source.
    /// </summary>
    public class MeterDataForwarderServiceClient : NetworkMeterDataServiceClient<IMeterDataForwarderService>
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("MeterDataForwarderServiceClient", SourceLevels.Information);

        /// <summary>
        /// Constructs a client of the @IMeterDataForwarderService. This client ensures that all of its calls to subscribe/unsubscribe from meter data are always successfully called on
        /// the service, and reconnects itself to the @IMeterDataForwarderService whenever necessary (i.e. whenever we think @IMeterDataForwarderService's host has rebooted, because that's
        /// when our last call to subscribe for meter data will have failed).
        /// </summary>
        public MeterDataForwarderServiceClient()
            : base(new ConnectedSimplexManagedClient<IMeterDataForwarderService>(
                    ConnectionUtilities.MyMeterDataManagerType(),
                    typeof(IMeterDataForwarderService).ToString(),
                    false,
                    new NetTcpBinding {Security = {Mode = SecurityMode.None}}))
        {
            // Tells the connection manager to ignore endpoint master or machine selection for this
            // service and manager type, the same call the distributor client makes.
            NetworkConnectionManager.Instance.SetServiceToIgnoreEndpointMasterOrMachine(ConnectionUtilities.MyMeterDataManagerType(), typeof(IMeterDataForwarderService).ToString());

            // Register for IP address changes so that we resubscribe for meter data whenever our IP address changes.
            string currentIpAddress;
            // Only the handler registration matters here; the returned address is discarded
            // because the subscription endpoint is rebuilt from the host's main IP address on
            // every subscribe.
            Singleton<HostNetworkInfo>.Instance.RegisterAndGetCurrentIpAddress(IpAddressChangedHandler, out currentIpAddress);
        }

        protected override SeverityTraceSource Trace
        {
            get { return trace; }
        }
    }
}
