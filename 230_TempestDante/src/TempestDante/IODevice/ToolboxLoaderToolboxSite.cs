/*
 * Applies production setup to a monitoring client. Every ClearView requests transmit monitoring
 * messages for transmitter channels, and when the environment specifier marks this as a
 * heavyweight controller it also subscribes globally to all transmitters. ProcessTokenToolboxSite
 * passes its client here and uses PublishView to decide whether drivers still need per-device
 * subscriptions.
 */
using SolteRen.ConMon;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Service that does any production-related setup of a DANTE environment configuration.
    /// </summary>
    /// 
    sealed class ToolboxLoaderToolboxSite : FileAttributeActivityQueue
    {
        public ToolboxLoaderToolboxSite()
        {
        }

        static void RequestTransmitterMonitoringMessages(Client message)
        {
            PriroraAssert.Assert(message != null);

            message.ChannelRegistrar.RequestReceiveMonitoringMessages(new MonitoringMessageRequest(ChannelType.Transmitter, ChannelDirection.Transmit, true));
        }

        static void SubscribeToAllTransmitters(Client message)
        {
            PriroraAssert.Assert(message != null);

            message.GlobalChannelSubscriber.GlobalSubscribe(new GlobalSubscriptionRequest(ChannelType.Transmitter));
        }

        #region Implementation of FileAttributeActivityQueue
        public bool PublishView
        {
            // Read from the singleton on every access, so it can differ between calls and is not
            // fixed at construction.
            get { return EnvironmentConfigurationSpecifier.Instance.HeavyweightController; }
        }

        void FileAttributeActivityQueue.ClearView(Client message)
        {
            RequestTransmitterMonitoringMessages(message);

            // Monitoring messages are requested unconditionally, while the global subscription
            // depends on PublishView at the moment of the call.
            if (PublishView)
            {
                SubscribeToAllTransmitters(message);
            }
        }
        #endregion
    }
}
