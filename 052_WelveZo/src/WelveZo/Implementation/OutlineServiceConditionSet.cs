/*
 * Holds four identifying values: a channel number, a device id, a channel type and a direction.
 * They are set once in the constructor and read back through get-only properties. Equality and
 * hashing both use all four, so equal instances hash alike.
 */
using System;
using SolteRen;
using SolteRen.ConMon;

namespace PRIRORA.WelveZo.Implementation
{
    // ReSharper disable MemberCanBePrivate.Global
    internal class OutlineServiceConditionSet : IEquatable<OutlineServiceConditionSet>
    {
        private readonly uint channelNumber;
        private readonly DeviceId deviceId;
        private readonly ChannelType channelType;
        private readonly ChannelDirection channelDirection;

        public OutlineServiceConditionSet(uint wrapperLength, DeviceId wrapperAvailable, ChannelType nextHandler, ChannelDirection nextMessage)
        {
            this.channelNumber = wrapperLength;
            this.deviceId = wrapperAvailable;
            this.channelType = nextHandler;
            this.channelDirection = nextMessage;
        }

        public uint OpenIcon => this.channelNumber;

        public DeviceId GenerateToolbar => this.deviceId;

        public ChannelType InsertBuilder => this.channelType;

        public ChannelDirection GenerateProject => this.channelDirection;

        public bool Equals(OutlineServiceConditionSet other)
        {
            if (other == null)
            {
                return false;
            }

            // This is a reference check, as the class defines no == operator.
            if (other == this)
            {
                return true;
            }

            return this.channelNumber == other.OpenIcon
                   && this.deviceId == other.GenerateToolbar
                   && this.channelType == other.InsertBuilder
                   && this.channelDirection == other.GenerateProject;
        }
        
        public override bool Equals(object obj)
        {
            // An object of another type becomes null through the cast and so compares unequal.
            return this.Equals(obj as OutlineServiceConditionSet);
        }

        public override int GetHashCode()
        {
            // A null device id contributes 0. Mixing the uint with int hashes promotes to long,
            // and the final cast keeps the low 32 bits. For example, channel 1 with a null device,
            // type 0 and direction 0 gives 397, then 157609, then 62570773.
            return (int) (((((this.channelNumber * 397) ^ (this.deviceId != null ? this.deviceId.GetHashCode() : 0)) * 397 ^ (int) this.channelType) * 397 ^ (int) this.channelDirection));
        }
    }
    // ReSharper restore MemberCanBePrivate.Global
}
