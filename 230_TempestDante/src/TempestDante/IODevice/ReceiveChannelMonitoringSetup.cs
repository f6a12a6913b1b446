/*
 * When a ConMon client is connected, requests receive-channel monitoring messages from it. Only
 * when the environment configuration marks this controller as heavyweight does it also subscribe
 * globally to receive channels.
 */
using PRIRORA.DanteDotNet.ConMon;
using SolteRen.ConMon;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
    internal sealed class ReceiveChannelMonitoringSetup : ClientCollectionEditorSerializer
    {
        public ReceiveChannelMonitoringSetup()
        {
        }

        /// <summary>
        /// Read from the configuration singleton on each access, so the value in effect at each
        /// connection is used.
        /// </summary>
        public bool IsHeavyweightController => EnvironmentConfigurationSpecifier.Instance.HeavyweightController;

        private static void RequestReceiveMonitoringMessages(Client client)
        {
            // Both helpers assert a non-null client before calling into its registrar or
            // subscriber.
            PriroraAssert.Assert(client != null);
            client.ChannelRegistrar.RequestReceiveMonitoringMessages(
                new MonitoringMessageRequest(ChannelType.Receive, ChannelDirection.Send, true));
        }

        private static void SubscribeGlobally(Client client)
        {
            PriroraAssert.Assert(client != null);
            client.GlobalChannelSubscriber.GlobalSubscribe(new GlobalSubscriptionRequest(ChannelType.Receive));
        }

        void ClientCollectionEditorSerializer.ConnectDatabase(Client client)
        {
            RequestReceiveMonitoringMessages(client);
            // Controllers that are not heavyweight receive monitoring messages but make no global
            // subscription.
            if (IsHeavyweightController)
            {
                SubscribeGlobally(client);
            }
        }
    }
}
