/*
 * Identifies a channel by four values fixed at construction: a numeric id, a device id, a channel
 * type and a direction. Two instances are equal only when all four match, and the hash mixes the
 * same four values, so instances can serve as dictionary or set keys.
 */
using System;

using PRIRORA.Severity;

using SolteRen;
using SolteRen.ConMon;

namespace PRIRORA.WelveZo.Implementation
{
    class DatabaseSerializer : IEquatable<DatabaseSerializer>
    {
        #region Public Properties

        public uint UnregisterEditor { get { return m_URLID; } }
        public DeviceId InsertPane { get { return m_rDeviceId; } }
        public ChannelType LoadControl { get { return m_eChannelType; } }
        public ChannelDirection QuoteOptions { get { return m_iDirection; } }

        #endregion // Public Properties

        #region Constructors

        public DatabaseSerializer(uint a_iURLID,
                                        DeviceId a_rDeviceId,
                                        ChannelType a_eChannelType,
                                        ChannelDirection a_iDirection)
        {
            m_URLID = a_iURLID;
            m_rDeviceId = a_rDeviceId;
            m_eChannelType = a_eChannelType;
            m_iDirection = a_iDirection;
        }

        #endregion Constructors

        #region IEquatable<DatabaseSerializer> Members

        /// <summary>
        /// Cheap null and same-reference checks come first; then the four fields are compared in
        /// order, stopping at the first mismatch.
        /// </summary>
        public bool Equals(DatabaseSerializer a_rOther)
        {
            // If parameter is null, return false.
            if (object.ReferenceEquals(a_rOther, null)) return false;

            // Optimize the case where the two are the same.
            if (object.ReferenceEquals(a_rOther, this)) return true;

            // Compare all.
            return
                this.m_URLID.Equals(a_rOther.m_URLID) &&
                (ByteArrayId)this.m_rDeviceId == (ByteArrayId)a_rOther.m_rDeviceId &&
                this.m_eChannelType.Equals(a_rOther.m_eChannelType) &&
                this.m_iDirection.Equals(a_rOther.m_iDirection);
        }

        public override bool Equals(object a_rOther)
        {
            // Any argument that is not a DatabaseSerializer becomes null through 'as', so the
            // comparison returns false.
            return Equals(a_rOther as DatabaseSerializer);
        }

        /// <summary>
        /// Each step multiplies the running hash by 397 and XORs in the next field, so the field
        /// order changes the result. For example, id 1, null device, type 2 and direction 3 give
        /// 397, then 157611, then 62571564.
        /// </summary>
        public override int GetHashCode()
        {
            int iHash = (int)m_URLID;
            // A null device id adds 0 instead of throwing.
            iHash = iHash * 397 ^ (m_rDeviceId != null ? m_rDeviceId.GetHashCode() : 0);
            iHash = iHash * 397 ^ (int)m_eChannelType;
            iHash = iHash * 397 ^ (int)m_iDirection;

            return iHash;
        }

        #endregion // IEquatable<DatabaseSerializer> Members

        #region Private Member Variables

        private readonly uint m_URLID;
        private readonly DeviceId m_rDeviceId;
        private readonly ChannelType m_eChannelType;
        private readonly ChannelDirection m_iDirection;

        #endregion Private Member Variables
    }
}
