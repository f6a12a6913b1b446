/*
 * Identifies one multi-part message stream by its multi-part id, source device, channel type and
 * direction, so parts arriving on different channels or directions are never merged. The four
 * fields are fixed at construction, and equality and hashing both use all four, which lets the
 * type serve as a dictionary key.
 */
using System;
using SolteRen;
using SolteRen.ConMon;


namespace PRIRORA.WelveZo.Implementation
{
    class ActionStream : IEquatable<ActionStream>
    {
        private readonly uint senderId;
        private readonly DeviceId messageSourceId;
        private readonly ChannelType networkChannel;
        private readonly ChannelDirection msgDirection;

        public ActionStream(uint multiPartId, DeviceId sourceDeviceId, ChannelType channelType, ChannelDirection direction)
        {
            senderId = multiPartId;
            messageSourceId = sourceDeviceId;
            networkChannel = channelType;
            msgDirection = direction;
        }

        public uint MultiPartId => senderId;

        public DeviceId MessageSourceId => messageSourceId;

        public ChannelType NetworkChannel => networkChannel;

        public ChannelDirection MsgDirection => msgDirection;

        public bool Equals(ActionStream other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(other, this))
                return true;
            // Source ids are compared after converting both to ByteArrayId, the same form the hash
            // uses, so keys that compare equal also hash alike.
            return senderId == other.MultiPartId && (ByteArrayId)messageSourceId == (ByteArrayId)other.MessageSourceId && networkChannel == other.NetworkChannel && msgDirection == other.MsgDirection;
        }
        public override bool Equals(object obj)
        {
            return Equals(obj as ActionStream);
        }
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = (int)senderId;
                // A null source id contributes 0; for example senderId 2 with a null source gives
                // (2 * 397) ^ 0 = 794 before the channel is mixed in.
                hash = (hash * 397) ^ (messageSourceId != null ? ((ByteArrayId)messageSourceId).GetHashCode() : 0);
                hash = (hash * 397) ^ (int)networkChannel;
                hash = (hash * 397) ^ (int)msgDirection;
                return hash;
            }
        }
    }
}
