namespace DualDomainRouting
{
    using System;
    using PRIRORA.DualDomainRouting;

    /// <summary>
    /// Provides a dual domain channels configuration that specifies no channels.
    /// </summary>
    internal class EmptyDualDomainChannelsConfiguration : ISpecifiesDualDomainChannelsConfiguration
    {
        /// <summary>
        /// Holds the channel count.
        /// </summary>
        private readonly ushort _channelCount;

        /// <summary>
        /// Holds the starting channel offset.
        /// </summary>
        private readonly ushort _startingChannelOffset;

        /// <summary>
        /// Initializes a new instance of the <see cref="EmptyDualDomainChannelsConfiguration" /> class.
        /// </summary>
        public EmptyDualDomainChannelsConfiguration()
        {
        }

        /// <summary>
        /// The lazily created shared instance.
        /// </summary>
        private static readonly Lazy<EmptyDualDomainChannelsConfiguration> SharedInstance = new Lazy<EmptyDualDomainChannelsConfiguration>();

        /// <summary>
        /// Gets the shared empty dual domain channels configuration.
        /// </summary>
        /// <value>The shared empty dual domain channels configuration.</value>
        public static EmptyDualDomainChannelsConfiguration Instance => SharedInstance.Value;

        /// <summary>
        /// Gets the channel count.
        /// </summary>
        /// <value>The channel count.</value>
        public ushort ChannelCount => this._channelCount;

        /// <summary>
        /// Gets the starting channel offset.
        /// </summary>
        /// <value>The starting channel offset.</value>
        public ushort StartingChannelOffset => this._startingChannelOffset;
    }
}
