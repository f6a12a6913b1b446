using System;
using System.Text;

namespace SolteRen.ConMon
{
    /// <summary>
    /// A request to register to receive monitoring messages on a channel
    /// </summary>
    public class MonitoringMessageRegisterRequest : RequestWithCallback<MonitoringMessageRegisterRequest>
    {
        private ChannelType m_channel;
        private ChannelDirection m_direction;
        private Boolean m_status;

        /// <summary>
        /// Constructs a request to register to receive monitoring messages
        /// </summary>
        /// <param name="channel">The type of channel for which to register for messages</param>
        /// <param name="direction">The channel direction for which to register for messages</param>
        /// <param name="status">If true, register, otherwise if false unregister</param>
        public MonitoringMessageRegisterRequest(ChannelType channel, ChannelDirection direction, Boolean status)
        {
            // The fields are assigned before the check, but the object is never returned when the
            // check throws.
            this.m_channel = channel;
            this.m_direction = direction;
            this.m_status = status;

            // None cannot be registered for; the exception passes "channel" as the message, not as
            // the parameter name.
            if (channel == ChannelType.None)
                throw new System.ArgumentException("channel");
        }

        /// <summary>
        /// The type of channel that should be used to transmit this message
        /// </summary>
        public ChannelType Channel
        {
            get { return this.m_channel; }
        }

        /// <summary>
        /// The direction of channel that you would like to register for on
        /// </summary>
        public ChannelDirection Direction
        {
            get { return this.m_direction; }
        }

        /// <summary>
        /// If true, this request registers, otherwise it unregisters
        /// </summary>
        public Boolean Status
        {
            get { return this.m_status; }
        }

        /// <summary>
        /// Formats values of this MonitoringMessageRegisterRequest for debugging purposes.
        /// </summary>
        /// <returns>A string representation of this MonitoringMessageRegisterRequest.</returns>
        public override string ToString()
        {
            StringBuilder debugStringBuilder = new StringBuilder();
            String delimL = "[", delimR = "]";
            // For example "...[Audio][Rx][True]", where the final value is true for register and
            // false for unregister.
            debugStringBuilder.Append(base.ToString()).Append(delimL)
                .Append(this.m_channel).Append(delimR).Append(delimL)
                .Append(this.m_direction).Append(delimR).Append(delimL)
                .Append(this.m_status).Append(delimR);
            return debugStringBuilder.ToString();
        }
    }
}
