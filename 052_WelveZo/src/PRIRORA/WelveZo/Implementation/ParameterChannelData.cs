using System.Linq;
using System.Text;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    /// <summary>
    /// Metadata and data pertaining only to a Channel.
    /// </summary>
    public class ParameterChannelData : ParameterData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterChannelData"/> class.
        /// </summary>
        /// <param name="channel">Channel.</param>
        /// <param name="state">User object.</param>
        public ParameterChannelData(uint? channel = null, object state = null)
            : base(state)
        {
            // A null channel means the data is not tied to a channel and falls back to a
            // parameter-only component ID.
            Channel = channel;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterChannelData"/> class.
        /// </summary>
        /// <param name="resultCode">Result code.</param>
        /// <param name="channel">Channel.</param>
        /// <param name="state">User object.</param>
        public ParameterChannelData(ResultCode resultCode, uint? channel = null, object state = null)
            : base(resultCode, state)
        {
            Channel = channel;
        }

        /// <summary>
        /// Gets the channel.
        /// </summary>
        public uint? Channel { get; private set; }

        /// <summary>
        /// When a channel is present, it becomes part of the component ID.
        /// </summary>
        public override ComponentId BuildComponentId(ParameterId parameterId)
        {
            // With no channel, the base class builds the ID from the parameter alone.
            if (!Channel.HasValue) 
                return base.BuildComponentId(parameterId);

            return new ComponentId(parameterId, Channel.Value);
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            var sb = new StringBuilder();
            // The prefix is written only when a channel exists, so channel-less data prints just
            // its state and result.
            if (Channel.HasValue) sb.Append("Ch: ").Append(Channel.Value);
            if (State != null) sb.Append(" [").Append(State).Append("]");
            if (ResultCode != ResultCode.Ok) sb.Append("[Result: ").Append(ResultCode).Append("]");
            return sb.ToString();
        }
    }
}
