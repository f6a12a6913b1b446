/*
 * Configures a ConMon client connection: it always requests outbound transmitter monitoring
 * messages, and on a heavyweight controller also subscribes globally to all transmitters.
 */
namespace PRIRORA.TempestDante.IODevice
{
    using SolteRen.ConMon;
    using PRIRORA.DanteDotNet.ConMon;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Configures ConMon clients to receive monitoring messages for transmitter channels.
    /// </summary>
    internal sealed class ConMonClientConfigurator : MenuFactoryMethodTree
    {
        #region  Methods

        private static void RequestTransmitterMonitoringMessages(Client client)
        {
            PriroraAssert.Assert(client != null);

            client.ChannelRegistrar.RequestReceiveMonitoringMessages(new MonitoringMessageRequest(ChannelType.Transmitter, ChannelDirection.Outbound, true));
        }
        private static void SubscribeToAllTransmitters(Client client)
        {
            PriroraAssert.Assert(client != null);

            client.GlobalChannelSubscriber.GlobalSubscribe(new GlobalSubscriptionRequest(ChannelType.Transmitter));
        }

        /// <summary>
        /// Read from the environment configuration on every access, so the choice reflects the
        /// setting at the time each client is configured.
        /// </summary>
        public bool IsHeavyweightController => EnvironmentConfigurationSpecifier.Instance.HeavyweightController;

        void MenuFactoryMethodTree.CopyConnection(Client client)
        {
            RequestTransmitterMonitoringMessages(client);
            // The monitoring request comes first and is made for every client; the global
            // subscription is made only on heavyweight controllers.
            if (IsHeavyweightController) SubscribeToAllTransmitters(client);
        }

        #endregion
    }
}
