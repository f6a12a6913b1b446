using System.Text;

namespace SolteRen.ConMon
{
    /// <summary>
    /// A request to control a global subscription, which will set up default subscriptions between
    /// multiple devices on the network
    /// </summary>
    public class GlobalSubscriptionRequest : RequestWithCallback<GlobalSubscriptionRequest> {
        /// <summary>
        /// Fixed at construction; ChannelType.None is accepted here, unlike in
        /// MonitoringMessageRegisterRequest.
        /// </summary>
        private ChannelType m_channel;

        /// <summary>
        /// Constructs a request to set up automatic global subscriptions for channels of this type
        /// </summary>
        /// <param name="channel">The channel type for which to automatically connect multiple devices</param>
        public GlobalSubscriptionRequest(ChannelType channel) {
            this.m_channel = channel;
        }

        /// <summary>
        /// Global subscriptions will be establish between sources and sinks for this type of audio channel
        /// </summary>
        public ChannelType Channel {
            get { return this.m_channel; }
        }

        /// <summary>
        /// Formats values of this GlobalSubscriptionRequest for debugging purposes.
        /// </summary>
        /// <returns>A string representation of this GlobalSubscriptionRequest.</returns>
        public override string ToString() {
            StringBuilder debugStringBuilder = new StringBuilder();
            // Appends the channel enum name after the base request text, for example "...[Audio]".
            debugStringBuilder.Append(base.ToString()).Append("[")
                .Append(this.m_channel).Append("]");
            return debugStringBuilder.ToString();
        }
    }
}
