using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    ///     Manages
    ///     controlParameters
    ///     within Tempest domain. Once indicated, monitors automatically all
    ///     parameters in device, and the environment configuration.
    /// </summary>
    internal sealed class ProjectInfoViewOptions : DockingPaneSetDriveConverter
    {
        public ProjectInfoViewOptions()
        {
        }

        /// <summary>
        /// Wildcard request on the vendor channel in the receive direction, so messages from every device
        /// are received, not one.
        /// </summary>
        private static void RequestMonitoringMessages(Client client)
        {
            PriroraAssert.Assert(client != null);

            client.ChannelRegistrar.RequestReceiveMonitoringMessages(new SolteRen.ConMon.MonitoringMessageRequest(
                            SolteRen.ConMon.ChannelType.VendorBroadcast,
                            SolteRen.ConMon.ChannelDirection.RX,
                            true));
        }

        // Explicitly include environment configuration parameters.
        private static void SubscribeGlobalChannel(Client client)
        {
            PriroraAssert.Assert(client != null);

            client.GlobalChannelSubscriber.GlobalSubscribe(new SolteRen.ConMon.GlobalSubscriptionRequest(SolteRen.ConMon.ChannelType.VendorBroadcast));
        }

        /// <summary>
        /// Controls wether heavyweight device control is used.
        /// </summary>
        public bool InsertControl
        {
            get
            {
                return EnvironmentConfigurationSpecifier.Instance.HeavyweightController;
            }
        }

        /// <summary>
        /// Monitoring is always requested; the global subscription is added only when the
        /// environment configuration asks for the heavyweight controller.
        /// </summary>
        void DockingPaneSetDriveConverter.ReplacePage(Client client)
        {
            // Monitor all parameters in the device.
            RequestMonitoringMessages(client);

            // Explicitly include environment configuration parameters.
            if (InsertControl)
            {
                SubscribeGlobalChannel(client);
            }
        }
    }
}
