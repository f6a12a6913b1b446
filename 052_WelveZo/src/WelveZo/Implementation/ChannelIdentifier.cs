/*
 * Identifies a channel by its number, device, type and direction, and compares instances by those
 * four values rather than by reference, so they can serve as keys in dictionaries or sets. Values
 * are fixed at construction, so the hash code stays stable.
 */
using SolteRen;
using SolteRen.ConMon;

namespace PRIRORA.WelveZo.Implementation
{
	internal class ChannelIdentifier : System.IEquatable<ChannelIdentifier>
	{
		private readonly uint channelNumber;
		private readonly DeviceId deviceId;
		private readonly ChannelType channelType;
		private readonly ChannelDirection direction;

		public ChannelIdentifier(uint channelNumber, DeviceId deviceId, ChannelType channelType, ChannelDirection direction)
		{
			this.channelNumber = channelNumber;
			this.deviceId = deviceId;
			this.channelType = channelType;
			this.direction = direction;
		}

		public uint ChannelNumber
		{
			get
			{
				return channelNumber;
			}
		}

		public DeviceId DeviceId
		{
			get
			{
				return deviceId;
			}
		}

		public ChannelType ChannelType
		{
			get
			{
				return channelType;
			}
		}

		public ChannelDirection Direction
		{
			get
			{
				return direction;
			}
		}

		/// <summary>
		/// A null argument gives false, and all four fields must match; deviceId is compared with
		/// the == operator of DeviceId.
		/// </summary>
		public bool Equals(ChannelIdentifier other)
		{
			if (other == null)
				return false;
			if (ReferenceEquals(other, this))
				return true;
			return channelNumber.Equals(other.ChannelNumber) &&
				   deviceId == other.DeviceId &&
				   channelType == other.ChannelType &&
				   direction == other.Direction;
		}

		public override bool Equals(object obj)
		{
			// Objects of other types become null through the as cast, so they compare unequal.
			return Equals(obj as ChannelIdentifier);
		}

		public override int GetHashCode()
		{
			// Mixes the fields by multiplying by 397 and applying xor, so field order affects the
			// hash; a null deviceId contributes 0.
			return (((((int)channelNumber * 397) ^ (deviceId != null ? deviceId.GetHashCode() : 0)) * 397) ^ (int)channelType) * 397 ^ (int)direction;
		}
	}
}
