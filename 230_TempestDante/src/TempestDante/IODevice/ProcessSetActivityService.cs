/*
 * Submits ConMon requests to a Dante client when it arrives: inbound status monitoring every time,
 * and a global subscription to the status channel only when the environment reports a heavyweight
 * controller. Each request carries a static callback that logs success or the request's error
 * string, while a submission the client refuses is logged at once. The only state kept is the
 * controller flag, fixed at construction.
 */
using SolteRen;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using System.ComponentModel.Composition;
using System.Diagnostics;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Requests inbound status monitoring of Dante IO devices and, where the environment is configured as a
    /// heavyweight controller, a global subscription to the Dante ConMon status channel.
    /// </summary>
    [Export]
    [Export(typeof(BookmarkAttributeActivityService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ProcessSetActivityService : BookmarkAttributeActivityService
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("TempestDante.IODevice.Comms.StatusMessagingEnvironment", SourceLevels.Information);

        private readonly bool heavyweightController;

        [ImportingConstructor]
        private ProcessSetActivityService([Import(AllowDefault = true)] ISpecifiesEnvironmentConfiguration environmentConfiguration)
        {
            // Without an imported environment configuration the flag is false, so only monitoring
            // is requested.
            heavyweightController = (environmentConfiguration != null) && environmentConfiguration.HeavyweightController;
        }

        private static void RequestStatusMonitoring(Client client)
        {
            // Asks the client's messaging configuration to accept inbound Status-channel
            // monitoring messages; the later outcome arrives through the callback.
            MonitoringMessageRequest request = new MonitoringMessageRequest(ChannelType.Status, ChannelDirection.Inbound, true)
            {
                Callback = OnMonitoringRequestCompleted
            };
            // A false return is logged here as a failed submission, separately from the outcome
            // the callback reports.
            if (!client.MessagingConfiguration.RequestReceiveMonitoringMessages(request))
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Failed to submit request to allow inbound status monitoring of Dante IO devices.");
            }
        }

        private static void SubscribeToStatusChannel(Client client)
        {
            GlobalSubscriptionRequest request = new GlobalSubscriptionRequest(ChannelType.Status)
            {
                Callback = OnGlobalSubscriptionCompleted
            };
            if (!client.GlobalSubscriber.GlobalSubscribe(request))
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Failed to submit request to configure a global subscription to the Dante ConMon status channel.");
            }
        }

        /// <summary>
        /// Exposes the heavyweight-controller flag that decides whether the global subscription is
        /// made.
        /// </summary>
        public bool QuoteContext
        {
            get
            {
                return heavyweightController;
            }
        }

        /// <summary>
        /// Monitoring is requested before the subscription; both are submitted for every client
        /// passed in, with no record of earlier clients.
        /// </summary>
        void BookmarkAttributeActivityService.UnregisterPartition(Client client)
        {
            RequestStatusMonitoring(client);
            if (QuoteContext)
            {
                SubscribeToStatusChannel(client);
            }
        }

        /// <summary>
        /// Static, so it relies only on the completed request for its message.
        /// </summary>
        private static void OnMonitoringRequestCompleted(MonitoringMessageRequest request)
        {
            if (request.WasSuccessful)
            {
                trace.TraceEvent(TraceEventType.Information, 0, "Successfully allowed inbound status monitoring of Dante IO devices.");
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Failed to allow inbound status monitoring of Dante IO devices: {0}.", request.ErrorString);
            }
        }
    
        private static void OnGlobalSubscriptionCompleted(GlobalSubscriptionRequest request)
        {
            if (request.WasSuccessful)
            {
                trace.TraceEvent(TraceEventType.Information, 0, "Successfully configured a global subscription to the Dante ConMon status channel.");
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Failed to configure a global subscription to the Dante ConMon status channel: {0}.", request.ErrorString);
            }
        }
    }
}
