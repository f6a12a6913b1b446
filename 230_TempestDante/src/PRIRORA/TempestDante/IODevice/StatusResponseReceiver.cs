/*
 * Two shared parts implement ImageConditionInfo, whose AddDeployment hands each of them a ConMon
 * Client. ProjectDesignerConditionInfo only stores that client and exposes it together with its
 * imported ActivatorEventArgsConditionInfo. ActivatorEventArgsConditionInfo uses the client to
 * request receipt of transmit monitoring messages. When the environment configuration marks this
 * process as a heavyweight controller, it also requests a global subscription to the transmit
 * channel. Each request's outcome is only traced, through its callback or when submission returns
 * false, and nothing is retried.
 */
using System.Diagnostics;
using PRIRORA.DanteDotNet.ConMon;
using SolteRen.ConMon;
using System.ComponentModel.Composition;
using PRIRORA.Severity;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Configures the client/server to exchange status messages about managed local devices.
    /// </summary>
    [Export(typeof(ImageConditionInfo))]
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ProjectDesignerConditionInfo : ImageConditionInfo
    {
        #region Fields

        /// <summary>
        /// As a field import, this is set by composition after the constructor runs rather than
        /// through it.
        /// </summary>
        [Import]
        private ActivatorEventArgsConditionInfo receivingEnvironment;

        /// <summary>
        /// (Transmit device related) client
        /// </summary>
        private Client client;
        /// <summary>
        /// This returns null until AddDeployment has been called, and returns the latest client
        /// after repeated calls.
        /// </summary>
        public Client ReplaceDockingPane
        {
            get { return client; }
        }
        public ActivatorEventArgsConditionInfo OpenDatabase
        {
            get { return this.receivingEnvironment; }
        }

        #endregion

        #region ConMon Configuration

        /// <summary>
        /// This is an explicit interface implementation, so it can only be called through
        /// ImageConditionInfo.
        /// </summary>
        void ImageConditionInfo.AddDeployment(
            Client client)
        {
            this.client = client;
        }

        #endregion
    }

    /// <summary>
    /// Configures the client/server to exchange messages about received local devices.
    /// </summary>
    [Export(typeof(ImageConditionInfo))]
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ActivatorEventArgsConditionInfo : ImageConditionInfo
    {
        #region Fields

        private readonly bool isHeavyweightController;

        #endregion

        #region Constructors

        /// <summary>
        /// With AllowDefault, a missing configuration export arrives as null, which makes the
        /// process a non-heavyweight controller.
        /// </summary>
        [ImportingConstructor]
        private ActivatorEventArgsConditionInfo(
            [Import(AllowDefault=true)]
            ISpecifiesEnvironmentConfiguration environmentConfiguration)
        {
            this.isHeavyweightController = 
                (environmentConfiguration != null)
                && environmentConfiguration.HeavyweightController;
        }

        #endregion

        #region ConMon Client Configuration
        /// <summary>
        /// Both static request helpers and their callbacks trace through this source.
        /// </summary>
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("TempestDante.IODevice.Comms.StatusMessagingEnvironment", SourceLevels.Information);

        /// <summary>
        /// Does a one-time ConMon subscription send request to allow the receipt of device monitoring messages from the remote device table.
        /// Does no checking of responses.
        /// </summary>
        private static void AllowInboundMonitoring(Client client)
        {
            // A false return means the request could not be submitted; success or failure after
            // submission is reported to the callback.
            if (!client.MessagingConfiguration.RequestReceiveMonitoringMessages(
                new MonitoringMessageRequest(ChannelType.Transmit, ChannelDirection.Transmit, true)
                {
                    Callback = (request) =>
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
                }))
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Failed to submit request to allow inbound status monitoring of Dante IO devices.");
            }
        }

        /// <summary>
        /// Does a one-time ConMon global subscription request to the transmit status channel.
        /// Does no checking of responses.
        /// </summary>
        private static void SubscribeGlobally(Client client)
        {
            // This mirrors the monitoring request: a false return is a submission failure, and the
            // callback traces the eventual outcome.
            if (!client.GlobalSubscriber.GlobalSubscribe(new GlobalSubscriptionRequest(ChannelType.Transmit)
            {
                Callback = (request) =>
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
            }))
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Failed to submit request to configure a global subscription to the Dante ConMon status channel.");
            }
        }
        #endregion

        /// <summary>
        /// This simply exposes the heavyweight-controller flag fixed at construction.
        /// </summary>
        public bool AddToolbar { get { return isHeavyweightController; } }

        /// <summary>
        /// Inbound monitoring is requested for every client, while the global subscription is added
        /// only for heavyweight controllers.
        /// </summary>
        void ImageConditionInfo.AddDeployment(Client client)
        {
            ActivatorEventArgsConditionInfo.AllowInboundMonitoring(client);

            if (this.AddToolbar)
            {
                ActivatorEventArgsConditionInfo.SubscribeGlobally(client);
            }
        }
    }
}
