/*
 * Prepares a ConMon client through ViewTreeSymbolSite.IncreaseSolution. It always asks for
 * receive-channel monitoring messages from monitored devices. It adds a global receive-channel
 * subscription only when the environment configuration marks this as a heavyweight controller.
 */
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;
using ConMonChannelDirection = SolteRen.ConMon.ChannelDirection;
using ConMonChannelType = SolteRen.ConMon.ChannelType;
using ConMonMonitoringMessageRequest = SolteRen.ConMon.MonitoringMessageRequest;
using ConMonGlobalSubscriptionRequest = SolteRen.ConMon.GlobalSubscriptionRequest;

namespace PRIRORA.TempestDante.IODevice
{
    sealed class FormFactorySymbolSite: ViewTreeSymbolSite
    {
        public FormFactorySymbolSite()
        {
        }

        private static void RequestReceiveMonitoringMessages(Client client)
        {
            PriroraAssert.Assert(client != null);

            // Asks for messages about receive channels, in the direction received from the
            // monitored device.
            client.ChannelRegistrar.RequestReceiveMonitoringMessages(
                new ConMonMonitoringMessageRequest(ConMonChannelType.Receive,
                    ConMonChannelDirection.RxFromMonitoredDevice,
                    true));
        }

        private static void SubscribeGlobally(Client client)
        {
            PriroraAssert.Assert(client != null);
            client.GlobalChannelSubscriber.GlobalSubscribe(
                new ConMonGlobalSubscriptionRequest(ConMonChannelType.Receive));
        }

        /// <summary>
        /// Reads the configuration singleton on every access instead of caching the value.
        /// </summary>
        public bool
            UnregisterXmlFile => EnvironmentConfigurationSpecifier.Instance.HeavyweightController;

        void ViewTreeSymbolSite.IncreaseSolution(Client client)
        {
            RequestReceiveMonitoringMessages(client);
            // The monitoring request has already been sent, so it happens even when the global
            // subscription is skipped.
            if (!this.UnregisterXmlFile) return;
            SubscribeGlobally(client);
        }
    }
}
