/*
 * Supplies a channel configuration whose ChannelCount and StartingChannelOffset are both zero,
 * because its fields are never assigned. It is shared through a lazily created Instance.
 */
using System;
using PRIRORA.DualDomainRouting;

namespace DualDomainRouting
{
    /// <summary>
    /// Channel configuration without any channels.
    /// </summary>
    internal class EmptyChannelsConfiguration : ISpecifiesDualDomainChannelsConfiguration
    {
        private readonly ushort channelCount;
        private readonly ushort startingChannelOffset;

        public EmptyChannelsConfiguration() { }

        /// <summary>
        /// Lazy with no factory builds the object through the public parameterless constructor on
        /// the first read of Instance, thread-safely by default.
        /// </summary>
        private static readonly Lazy<EmptyChannelsConfiguration> LazyInstance = new Lazy<EmptyChannelsConfiguration>();

        public static EmptyChannelsConfiguration Instance => LazyInstance.Value;
        public ushort ChannelCount => channelCount;
        public ushort StartingChannelOffset => startingChannelOffset;
    }
}
