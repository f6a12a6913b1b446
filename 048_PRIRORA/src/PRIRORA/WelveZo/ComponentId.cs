using System;
using PRIRORA.WelveZo.Ownership;

namespace PRIRORA.WelveZo
{
    /// <summary>
    /// Identifies one component of a device: a parameter, alone, on a channel, or in an ownership
    /// domain. For a domain, the domain index is held as the channel.
    /// </summary>
    public sealed class ComponentId : IEquatable<ComponentId>
    {
        private readonly ParameterId m_parameterId;
        private readonly uint m_channel;
        private readonly DomainId m_ownershipDomainId;
        private readonly bool m_ownershipDomainIdApplies;

        public ComponentId(ParameterId parameterId)
            : this(parameterId, 0U)
        {
        }

        public ComponentId(ParameterId parameterId, uint channel)
        {
            m_parameterId = parameterId;
            m_channel = channel;
        }

        public ComponentId(ParameterId parameterId, DomainId ownershipDomainId, uint domainIndex)
            : this(parameterId, domainIndex)
        {
            m_ownershipDomainId = ownershipDomainId;
            m_ownershipDomainIdApplies = true;
        }

        /// <summary>
        /// Builds the id of a parameter on a channel, in the ownership domain when one is given.
        /// </summary>
        public static ComponentId Build(ParameterId parameterId, uint channel, DomainId? ownershipDomainId)
        {
            return ownershipDomainId.HasValue
                ? new ComponentId(parameterId, ownershipDomainId.Value, channel)
                : new ComponentId(parameterId, channel);
        }

        public ParameterId ParameterId
        {
            get { return m_parameterId; }
        }

        /// <summary>
        /// The channel, or the domain index when <see cref="OwnershipDomainIdApplies"/>; 0 for none.
        /// </summary>
        public uint Channel
        {
            get { return m_channel; }
        }

        public DomainId OwnershipDomainId
        {
            get { return m_ownershipDomainId; }
        }

        public bool OwnershipDomainIdApplies
        {
            get { return m_ownershipDomainIdApplies; }
        }

        public bool Equals(ComponentId other)
        {
            if (ReferenceEquals(other, null))
                return false;

            return m_parameterId == other.m_parameterId
                   && m_channel == other.m_channel
                   && m_ownershipDomainIdApplies == other.m_ownershipDomainIdApplies
                   && m_ownershipDomainId == other.m_ownershipDomainId;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ComponentId);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (int)m_parameterId;
                hashCode = (hashCode * 397) ^ (int)m_channel;
                hashCode = (hashCode * 397) ^ (m_ownershipDomainIdApplies ? (int)m_ownershipDomainId + 1 : 0);
                return hashCode;
            }
        }
    }
}
