/*
 * Keeps this process subscribed for meter data from the local meter data manager's distributor
 * service, reached over an unsecured named-pipe connection. The endpoint it registers is a
 * loopback address with a UDP port chosen by this component's type. Each subscribe or unsubscribe
 * goes through the service accessor, stores the accessor's result, and records which of the two
 * calls came last. Show prints that state before the base state. Renewal from the base timer
 * repeats the full subscribe.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.ServiceModel;
using PRIRORA.ConnectivityDiscoveryLib;
using PRIRORA.NetworkConnectedClientManagerLib;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.MeterDataServices
{
    public class MeterDataDistributorServiceClient : MeterDataServiceClient<IMeterDataDistributorService>
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("MeterDataDistributorServiceClient", SourceLevels.Information);
		/// <summary>
		/// The loopback address, so this endpoint points at this machine and, unlike the base
		/// class's endpoint, never depends on the host's main IP.
		/// </summary>
		private static readonly string CurrentIpAddress = IPAddress.Loopback.ToString();
		
		/// <summary>
		/// Records which of the two calls ran most recently; NONE until the first one.
		/// </summary>
		private enum ActivationRequestType
        {
			NONE,
			SUBSCRIBE_METER_DATA,
			UNSUBSCRIBE_METER_DATA,
		}

        /// <summary>
        /// Builds a client of the @IMeterDataDistributorService.
        /// </summary>
        public MeterDataDistributorServiceClient() : base(new ConnectedSimplexManagedClient<IMeterDataDistributorService>
			(ConnectionUtilities.MyMeterDataManagerType(),
			typeof(IMeterDataDistributorService).ToString(),
			false,
			new NetNamedPipeBinding { Security = { Mode = NetNamedPipeSecurityMode.None} }))
        {
            NetworkConnectionManager.Instance.SetServiceToIgnoreEndpointMasterOrMachine(ConnectionUtilities.MyMeterDataManagerType(),typeof(IMeterDataDistributorService).ToString());
        }

        /// <summary>
        /// Null until the first attempt, which Show prints as "Never tried"; after that, the value
        /// the accessor returned for the latest attempt.
        /// </summary>
        private bool? subscribeSuccess;
        private bool? unsubscribeSuccess;
        private ActivationRequestType lastActivationRequest = ActivationRequestType.NONE;

        protected override SeverityTraceSource Trace
        {
            get { return trace; }
        }

        protected override string BuildMeterDataSubscriptionEndpoint()
        {
            ComponentType myComponentType = NetworkComponentTypeHelper.ToComponentType(NetworkDatabase.Instance.ComponentType);

            // If we're in broadcast mode (we've set an option saying "don't distribute data, just broadcast it; if we're in broadcast
            // mode and we're a meter data distributor, we should instead subscribe for data acting as if we're a meter forwarder.
            if (Options.Options.IsBroadcastFamily && myComponentType == ComponentType.MeterDataDistributor)
                myComponentType = ComponentType.MeterDataForwarder;

            // The lookup uses the possibly substituted type, so a distributor in broadcast mode
            // gets the forwarder's port.
            int? meterDestPortForThisComponentType = MeterDestinations.GetMeterDestUdpPort(myComponentType);

            return BuildEndpointFromIpAndPort(CurrentIpAddress, meterDestPortForThisComponentType.ToString());
        }

        protected override void SubscribeForMeterData()
        {
            base.SubscribeForMeterData();
            // The base call has already started the renew timer, so a failed attempt here is tried
            // again on the next timer tick.
            subscribeSuccess = ServiceAccessor.AccessService(SubscribeWithService);
            lastActivationRequest = ActivationRequestType.SUBSCRIBE_METER_DATA;
        }

        protected override void RenewSubscription()
        {
            // Renewal repeats the whole subscribe, so subscribeSuccess and lastActivationRequest
            // also reflect the latest timer tick.
            SubscribeForMeterData();
        }

        protected override void UnsubscribeForMeterData()
        {
            // The base call stops the timer first, so a pending renewal cannot resubscribe right
            // after this unsubscribe.
            base.UnsubscribeForMeterData();
            unsubscribeSuccess = ServiceAccessor.AccessService(UnsubscribeWithService);
            lastActivationRequest = ActivationRequestType.UNSUBSCRIBE_METER_DATA;
        }

        public override void Show(string preamble)
        {
            Console.WriteLine($"{preamble}Last Subscription Call: {lastActivationRequest}");
            Console.WriteLine($"{preamble}Last Subscribe Success: {(subscribeSuccess.HasValue ? subscribeSuccess.Value.ToString() : "Never tried")}");
            Console.WriteLine($"{preamble}Last Unsubscribe Success: {(unsubscribeSuccess.HasValue ? unsubscribeSuccess.Value.ToString() : "Never tried")}");
            base.Show(preamble);
        }
		/// <summary>
		/// The endpoint is rebuilt on every call rather than stored, so subscribe and unsubscribe
		/// each use the broadcast option and component type in effect at that moment.
		/// </summary>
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
