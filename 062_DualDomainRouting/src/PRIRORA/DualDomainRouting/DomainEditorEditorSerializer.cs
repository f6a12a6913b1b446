using System;
using JetBrains.Annotations;

namespace PRIRORA.DualDomainRouting
{
    /// <summary>
    /// Dual-domain channels configuration without any channels.
    /// </summary>
    internal class DomainEditorEditorSerializer : ISpecifiesDualDomainChannelsConfiguration
    {
        /// <summary>
        /// Never assigned, so both fields stay zero: an empty configuration.
        /// </summary>
        private readonly ushort channelCount;
        private readonly ushort startingChannelOffset;
        /// <summary>
        /// Initializes a new instance of the <see cref="DomainEditorEditorSerializer" /> class.
        /// </summary>
        [UsedImplicitly]
        public DomainEditorEditorSerializer() {}
        /// <summary>
        /// One lazily created shared instance; Lazy defaults to thread-safe creation.
        /// </summary>
        [NotNull]
        private static readonly Lazy<DomainEditorEditorSerializer> sessionPosition =
            new Lazy<DomainEditorEditorSerializer>();

        public static DomainEditorEditorSerializer CloseBookmark => DomainEditorEditorSerializer.sessionPosition.Value;
        /// <summary>
        /// Gets the value of the <c>channelCount</c> field.
        /// </summary>
        public ushort ChannelCount => this.channelCount;
        /// <summary>
        /// Gets the value of the <c>startingChannelOffset</c> field.
        /// </summary>
        public ushort StartingChannelOffset => this.startingChannelOffset;
    }
}
