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
    /// Client of the raw meter data service over TCP. Unlike the forwarder client, it does not set
    /// the service to ignore endpoint master or machine selection.
    /// </summary>
    public class RawMeterDataServiceClient : NetworkMeterDataServiceClient<IRawMeterDataService>
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("RawMeterDataServiceClient", SourceLevels.Information);

        /// <summary>
        /// Constructs a client of the @IRawMeterDataService. This client ensures that all of its calls to subscribe/unsubscribe from meter data are always successfully called on
        /// the service, and reconnects itself to the @IRawMeterDataService whenever necessary (i.e. whenever we think @IRawMeterDataService's host has rebooted, because that's
        /// when our last call to subscribe for meter data will have failed).
        /// </summary>
        public RawMeterDataServiceClient() : base(new ConnectedSimplexManagedClient<IRawMeterDataService>(
                ConnectionUtilities.MyMeterDataManagerType(),
                typeof(IRawMeterDataService).ToString(),
                false,
                new NetTcpBinding {Security = {Mode = SecurityMode.None}}))
        {
            // Register for IP address changes so that we resubscribe for meter data whenever our IP address changes.
            string currentIpAddress;
            // Only the handler registration matters; an IP change unsubscribes the old endpoint
            // and then subscribes with a freshly built one.
            Singleton<HostNetworkInfo>.Instance.RegisterAndGetCurrentIpAddress(IpAddressChangedHandler, out currentIpAddress);
        }

        protected override SeverityTraceSource Trace
        {
            get { return trace; }
        }
    }
}
