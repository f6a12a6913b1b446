using System;
using SolteRen;
using SolteRen.ConMon;

namespace PRIRORA.WelveZo.Implementation
{
    /// <summary>
    /// Represents the identity of a WelveZo connection request.
    /// </summary>
    internal class ConnectionQueue: IEquatable<ConnectionQueue>
    {
        private readonly uint m_key;

        private readonly DeviceId m_deviceId;

        private readonly ChannelType m_channelType;

        private readonly ChannelDirection m_channelDirection;

        /// <summary>
        /// Creates a new instance of the request identity class.
        /// </summary>
        /// <param name="key">connection key used to identify the connection and used in ConMon message building</param>
        /// <param name="deviceId">Defines identifier for the Dante device of the connection</param>
        /// <param name="channelType">The channel type.</param>
        /// <param name="channelDirection">The channel direction.</param>
        public ConnectionQueue(uint key, DeviceId deviceId, ChannelType channelType, ChannelDirection channelDirection)
        {
            // Fields are readonly, so the identity and its hash never change after construction
            // and a stored key stays findable.
            m_key = key;
            m_deviceId = deviceId;
            m_channelType = channelType;
            m_channelDirection = channelDirection;
        }

        /// <summary>
        /// Gets the key.
        /// </summary>
        /// <value>
        /// The key.
        /// </value>
        public uint AddSelection
        {
            get
            {
                return m_key;
            }
        }

        /// <summary>
        /// Gets the device identifier.
        /// </summary>
        /// <value>
        /// The device identifier.
        /// </value>
        public DeviceId ShowTreeNode
        {
            get
            {
                return m_deviceId;
            }
        }

        /// <summary>
        /// Gets the type of the channel.
        /// </summary>
        /// <value>
        /// The type of the channel.
        /// </value>
        public ChannelType RemoveDrive
        {
            get
            {
                return m_channelType;
            }
        }

        /// <summary>
        /// Gets the channel direction.
        /// </summary>
        /// <value>
        /// The channel direction.
        /// </value>
        public ChannelDirection AllocateXmlFile
        {
            get
            {
                return m_channelDirection;
            }
        }

        /// <summary>
        /// Determines whether the specified <see cref="ConnectionQueue" /> is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="ConnectionQueue" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="ConnectionQueue" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(ConnectionQueue other)
        {
            if (other == null)
            {
                return false;
            }

            // Same instance is equal without comparing fields; the null check above keeps the
            // field reads below from failing.
            if (ReferenceEquals(other, this))
            {
                return true;
            }

            // Two requests match only when key, device, channel type and direction all match, so
            // this type can serve as a dictionary or set key for pending requests.
            return m_key == other.AddSelection &&
                   object.Equals(m_deviceId, other.ShowTreeNode) &&
                   m_channelType == other.RemoveDrive &&
                   m_channelDirection == other.AllocateXmlFile;
        }

        /// <summary>
        /// Equalses the specified object.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>
        /// true if specified object is equal to current object, otherwise false.
        /// </returns>
        public override bool Equals(object obj)
        {
            // A non-ConnectionQueue object becomes null through the cast and so compares unequal.
            return Equals(obj as ConnectionQueue);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            unchecked
            {
                // Fields are folded with the prime 397 so that equal requests hash alike;
                // unchecked lets the multiply wrap, and a null device counts as zero.
                return (((((int)m_key*397) ^ (m_deviceId != null
                                                          ? m_deviceId.GetHashCode()
                                                          : 0))*397) ^ (int)m_channelType)*397 ^ (int)m_channelDirection;
            }
        }
    }
}
