/*
 * Configures a ConMon client for transmit channels through the
 * ReferenceFactoryConditionSet.ClosePage hook. Outbound transmit-channel monitoring messages are
 * requested every time. A global transmit-channel subscription is added only when the
 * environment's HeavyweightController setting is true. Both helpers assert that the client is
 * non-null before using it.
 */
using SolteRen.ConMon;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.WelveZo.Device;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
    sealed class MemoryTypeConditionSet : ReferenceFactoryConditionSet
    {
        public MemoryTypeConditionSet () {}

        static void RequestTransmitChannelMonitoring ( Client client)
        {
            PriroraAssert.Assert (condition: client != null);
            client.MessagingConfiguration.RequestReceiveMonitoringMessages (request: new MonitoringMessageRequest (channelType:  ChannelType.TransmitChannel
                                                                                        , desiredChannelDirection: ChannelDirection.Outbound
                                                                                        , desiredStatus: true
                                                                                        ));
        }

        static void SubscribeTransmitChannelsGlobally ( Client client)
        {
            PriroraAssert.Assert (condition: client != null);
            client.GlobalSubscriber.GlobalSubscribe (request: new GlobalSubscriptionRequest (channelType:  ChannelType.TransmitChannel));
        }

        /// <summary>
        /// The value is read from the environment configuration on every access, so ClosePage
        /// follows the setting at the time it runs.
        /// </summary>
        public bool DisableClient => EnvironmentConfigurationSpecifier.Instance.HeavyweightController;

        /// <summary>
        /// Monitoring is requested first. The global subscription is an extra step on top of it,
        /// not a replacement.
        /// </summary>
        void ReferenceFactoryConditionSet.ClosePage( Client client )
        {
            RequestTransmitChannelMonitoring (client);

            if (DisableClient)
                SubscribeTransmitChannelsGlobally (client);
        }
    }
}
