/*
 * Two MEF parts, each of which receives a ConMon client through the explicitly implemented
 * AspectTreeStubLoader.DisposeTemplate. ConnectionEventArgsStubLoader keeps that client and
 * exposes it alongside the imported monitoring configurator. IconAttributeStubLoader uses the
 * client to request inbound status monitoring and, for a heavyweight controller, a global
 * subscription to the status channel. Results come back through static callbacks that only trace
 * success or failure.
 */
using PRIRORA.DanteDotNet.ConMon;
using System.ComponentModel.Composition;

namespace PRIRORA.TempestDante.IODevice
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(AspectTreeStubLoader))]
    [Export]
    internal sealed class ConnectionEventArgsStubLoader : AspectTreeStubLoader
    {
        /// <summary>
        /// Set by MEF field import after construction, so it is not available inside the
        /// constructor.
        /// </summary>
        [Import]
        private IconAttributeStubLoader monitoringConfigurator;
        /// <summary>
        /// Null until DisposeTemplate is called; ExitIcon returns whichever client was last passed
        /// in.
        /// </summary>
        private PRIRORA.DanteDotNet.ConMon.Client client;
        public ConnectionEventArgsStubLoader()
        {
        }

        void AspectTreeStubLoader.DisposeTemplate(PRIRORA.DanteDotNet.ConMon.Client client)
        {
            this.client = client;
        }

        public PRIRORA.DanteDotNet.ConMon.Client ExitIcon
        {
            get
            {
                return client;
            }
        }

        public IconAttributeStubLoader CloneDevice
        {
            get
            {
                return monitoringConfigurator;
            }
        }
    }

    /// <summary>
    /// Enables inbound ConMon status monitoring for Dante Devices.
    /// </summary>
    [Export]
    [Export(typeof(AspectTreeStubLoader))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class IconAttributeStubLoader : AspectTreeStubLoader
    {
        /// <summary>
        /// Fixed at construction; it decides whether a global status subscription is made.
        /// </summary>
        private readonly bool heavyweightController;

        [ImportingConstructor]
        private IconAttributeStubLoader([Import(AllowDefault = true)]PRIRORA.TempestDante.IODevice.ISpecifiesEnvironmentConfiguration environmentConfiguration)
        {
            // The configuration import is optional, so an absent configuration counts as not
            // heavyweight.
            heavyweightController = environmentConfiguration != null && environmentConfiguration.HeavyweightController;
        }

        /// <summary>
        /// Submits a request to allow inbound ConMon monitoring of Dante IO devices.
        /// </summary>
        private static void RequestInboundStatusMonitoring(PRIRORA.DanteDotNet.ConMon.Client client)
        {
            var messagingConfiguration = client.MessagingConfiguration;

            // The callback reports the final outcome later. A false return from the request call
            // means only that submission failed, and it is logged as an Error straight away.
            var monitoringMessageRequest = new SolteRen.ConMon.MonitoringMessageRequest
                (SolteRen.ConMon.ChannelType.Status, SolteRen.ConMon.ChannelDirection.Incoming, true)
            {
                Callback = HandleMonitoringMessageRequestCompleted
            };

            if (!messagingConfiguration.RequestReceiveMonitoringMessages(monitoringMessageRequest))
            {
                PRIRORA.TempestDante.Tracing.SystemEventsTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to submit request to allow inbound status monitoring of Dante IO devices.");
            }
        }

        private static void SubscribeToGlobalStatusChannel(PRIRORA.DanteDotNet.ConMon.Client client)
        {
            var globalSubscriber = client.GlobalSubscriber;

            var globalSubscriptionRequest = new SolteRen.ConMon.GlobalSubscriptionRequest
                (SolteRen.ConMon.ChannelType.Status)
            {
                Callback = HandleGlobalSubscriptionRequestCompleted
            };

            // As with the monitoring request, a submission failure is traced as Error, while the
            // callback traces the final result at Information or Warning.
            if (!globalSubscriber.GlobalSubscribe(globalSubscriptionRequest))
            {
                PRIRORA.TempestDante.Tracing.SystemEventsTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    "Failed to submit request to configure a global subscription to the Dante ConMon status channel.");
            }
        }
        public bool ResolveDirectory
        {
            get
            {
                return heavyweightController;
            }
        }

        void AspectTreeStubLoader.DisposeTemplate(PRIRORA.DanteDotNet.ConMon.Client client)
        {
            RequestInboundStatusMonitoring(client);
            // Inbound monitoring is always requested. The global subscription is added only for a
            // heavyweight controller, after the monitoring request has been submitted.
            if (ResolveDirectory)
            {
                SubscribeToGlobalStatusChannel(client);
            }
        }

        /// <summary>
        /// Success is traced as Information, and failure as Warning with the request's ErrorString;
        /// no retry is made.
        /// </summary>
        private static void HandleMonitoringMessageRequestCompleted(SolteRen.ConMon.MonitoringMessageRequest request)
        {
            if (request.WasSuccessful)
            {
                PRIRORA.TempestDante.Tracing.SystemEventsTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Successfully allowed inbound status monitoring of Dante IO devices.");
            }
            else
            {
                PRIRORA.TempestDante.Tracing.SystemEventsTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Failed to allow inbound status monitoring of Dante IO devices: {0}.", request.ErrorString);
            }
        }

        /// <summary>
        /// Traces the global subscription result the same way the monitoring callback traces its
        /// request.
        /// </summary>
        private static void HandleGlobalSubscriptionRequestCompleted(SolteRen.ConMon.GlobalSubscriptionRequest request)
        {
            if (request.WasSuccessful)
            {
                PRIRORA.TempestDante.Tracing.SystemEventsTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                    "Successfully configured a global subscription to the Dante ConMon status channel.");
            }
            else
            {
                PRIRORA.TempestDante.Tracing.SystemEventsTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0,
                    "Failed to configure a global subscription to the Dante ConMon status channel: {0}.", request.ErrorString);
            }
        }
    }
}
