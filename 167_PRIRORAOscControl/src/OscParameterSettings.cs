using System;
using System.Collections.Generic;

namespace PRIRORA.OscControl
{
    /// <summary>
    /// Optional settings for handling OSC parameters. Should be inherited from for parameters that require specific behaviour
    /// (e.g. converting from a different scale or checking argument validity).
    /// </summary>
    public class OscParameterSettings
    {
        /// <summary>
        /// Constructs a new <see cref="OscParameterSettings"/>.
        /// </summary>
        /// <param name="id">The ID of this parameter settings object.</param>
        /// <param name="address">The OSC address this parameter resides at.</param>
        /// <param name="aliasAddress">An aliased OSC address this argument resides at. Both the regular and aliased addresses are used when sending messages. Pass <see langword="null"/> to ignore this behaviour.</param>
        public OscParameterSettings(DeviceParameterId id, string address, string aliasAddress = null)
        {
            DeviceParameterId = id;
            Address = address;
            AliasAddress = aliasAddress;
            m_mostRecentValuePerChannel = new Dictionary<int, object>();
        }

        /// <summary>
        /// Key for values sent without a channel. A real channel of -1 shares this key.
        /// </summary>
        private const int NoChannel = -1;
        private readonly Dictionary<int, object> m_mostRecentValuePerChannel;

        /// <summary>
        /// default(Type) is null. It lets a null argument pass, because argument?.GetType() is then
        /// null.
        /// </summary>
        private static readonly HashSet<Type> s_validParameterTypes = new HashSet<Type>
        {
            typeof(int),
            typeof(float),
            typeof(string),
            default(Type)
        };

        /// <summary>
        /// The <see cref="DeviceParameterId"/> of this parameter settings object.
        /// </summary>
        public DeviceParameterId DeviceParameterId { get; }
        
        /// <summary>
        /// OSC address this parameter resides at.
        /// </summary>
        public string Address { get; }
        
        /// <summary>
        /// An aliased OSC address this parameter also resides at. Both the regular and aliased addresses are used when sending messages.
        /// <see langword="null"/> indicates that this behaviour should be ignored.
        /// </summary>
        public string AliasAddress { get; }
        
        /// <summary>
        /// Checks whether the type of the provided object is a valid parameter type. Used for debugging.
        /// </summary>
        public static bool ArgumentIsValidType(object argument)
        {
            // Only exact type matches count. For example, double, long and byte[] are rejected.
            return s_validParameterTypes.Contains(argument?.GetType());
        }
        
        /// <summary>
        /// Checks whether the provided value is valid for this parameter. Used for debugging.
        /// </summary>
        public virtual bool ArgumentIsValid(object value)
        {
            // The base class accepts every value, including null. Subclasses narrow this.
            return true;
        }

        /// <summary>
        /// Sets the most recent value sent by a call to <see cref="TranslatingOscDevice.SendMessage"/>.
        /// </summary>
        /// <param name="value">The value to set.</param>
        /// <param name="channelNumber">The specific channel this value corresponds to, if any.</param>
        public void SetMostRecentValue(object value, int? channelNumber = null)
        {
            var channelAsKey = channelNumber ?? NoChannel;
            // Only the latest value per channel is kept. A value stored without a channel is
            // separate from every numbered channel.
            m_mostRecentValuePerChannel[channelAsKey] = value;
        }

        /// <summary>
        /// Attempts to retrieve the most recent value sent by a call to <see cref="TranslatingOscDevice.SendMessage"/>.
        /// </summary>
        /// <param name="value">The value, if one is available.</param>
        /// <param name="channelNumber">A specific channel to retrieve the value for.</param>
        /// <returns><see langword="true"/> if a value was stored for the provided channel, <see langword="false"/> if not.</returns>
        public bool TryGetMostRecentValue(out object value, int? channelNumber = null)
        {
            var channelAsKey = channelNumber ?? NoChannel;

            // A stored null still returns true, with value set to null.
            if (m_mostRecentValuePerChannel.TryGetValue(channelAsKey, out value))
            {
                return true;
            }

            return false;
        }
    }
}
