/*
 * Sets up physical-channel monitoring on a client: it always asks to receive monitoring messages
 * for transmitted physical channels, and it subscribes globally to physical channels only when the
 * environment configuration marks this process as a heavyweight controller. The explicit interface
 * method is the entry point and calls the two static helpers in that order.
 */
namespace PRIRORA.TempestDante.IODevice
{
    using PRIRORA.DanteDotNet.ConMon;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Device Initializer for <see cref="HeavyweightDeviceProtocolSpecifier"/> Dante devices.
    /// </summary>
    internal sealed class PhysicalChannelMonitoringInitializer : ConditionListOutlineAttribute
    {
        public PhysicalChannelMonitoringInitializer()
        {
        }

        private static void RequestTransmitMonitoringMessages(Client client)
        {
            // A null client is a broken precondition here, because the next line dereferences it
            // without a check.
            PriroraAssert.Assert(client != null);
            // ReSharper disable once PossibleNullReferenceException
            client.ChannelRegistrar.RequestReceiveMonitoringMessages(new SolteRen.ConMon.MonitoringMessageRequest(SolteRen.ConMon.ChannelType.Physical, SolteRen.ConMon.ChannelDirection.Transmit, true));
        }

        private static void SubscribeGlobally(Client client)
        {
            PriroraAssert.Assert(client != null);
            // ReSharper disable once PossibleNullReferenceException
            client.GlobalChannelSubscriber.GlobalSubscribe(new SolteRen.ConMon.GlobalSubscriptionRequest(SolteRen.ConMon.ChannelType.Physical));
        }

        /// <summary>
        /// This is read on every access rather than cached, so the current configuration value
        /// decides each initialization.
        /// </summary>
        public bool IsHeavyweightController => EnvironmentConfigurationSpecifier.Instance.HeavyweightController;

        void ConditionListOutlineAttribute.EditTextFile(Client client)
        {
            RequestTransmitMonitoringMessages(client);
            if (this.IsHeavyweightController)
            {
                // A lightweight controller stops after the monitoring request and never makes a
                // global subscription.
                SubscribeGlobally(client);
            }
        }
    }
}
