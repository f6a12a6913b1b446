/*
 * Describes a contiguous block of dual-domain channels by its count and starting offset within a
 * 64-channel range. It is a value type serialized through its two properties.
 */
using System.Runtime.Serialization;
using System.Text;
using PRIRORA.DualDomainRouting;

namespace PRIRORA.LiveDanteExpansion.DualDomain.Config
{
	[DataContract]
	public struct DualDomainChannelsConfiguration : ISpecifiesDualDomainChannelsConfiguration
	{
		private ushort m_channelCount;

		private ushort m_startingChannelOffset;

		public DualDomainChannelsConfiguration(ushort channelCount, ushort startingChannelOffset)
			: this()
		{
			ChannelCount = channelCount;
			StartingChannelOffset = startingChannelOffset;
		}

		public static bool OffsetAndCountAreValid(ushort channelCount, ushort startingChannelOffset)
			=> startingChannelOffset + channelCount <= 64;

		[DataMember] public ushort ChannelCount
		{
			get => m_channelCount;
			private set => m_channelCount = value;
		}

		[DataMember] public ushort StartingChannelOffset
		{
			get => m_startingChannelOffset;
			private set => m_startingChannelOffset = value;
		}

		[OnDeserialized] private void HandleDeserialized(StreamingContext context) {}

		public override string ToString()
		{
			return new StringBuilder("Dual domain channels config ")
				.Append("[count: ").Append(ChannelCount).Append("]")
				.Append("[offset: ").Append(StartingChannelOffset).Append("]")
				.ToString();
		}
	}
}
