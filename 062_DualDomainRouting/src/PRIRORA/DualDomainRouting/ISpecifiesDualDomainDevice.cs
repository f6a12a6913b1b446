namespace PRIRORA.DualDomainRouting
{
    using BulkIO;
    using PRIRORA.TempestDante;

    /// <summary>
    /// Specifies the TDM and Dante communications protocols used for dual-domain routing.
    /// </summary>
    public interface ISpecifiesDualDomainProtocols
    {
        TdmCommunicationsProtocol TdmProtocol { get; }

        DanteCommunicationsProtocol DanteProtocol { get; }
    }

    /// <summary>
    /// Describes a block of DDR channels by its size and first offset.
    /// </summary>
    public interface ISpecifiesDualDomainChannelsConfiguration
    {
        /// <summary>
        /// Number of channels in the block; unsigned, so never negative.
        /// </summary>
        ushort ChannelCount { get; }
        /// <summary>
        /// Offset of the first channel in the block.
        /// </summary>
        ushort StartingChannelOffset { get; }
    }

    /// <summary>
    /// Specifies the necessary information for reconstructing a device configuration.
    /// (Proposed to be) implemented by the type responsible for modeling configurations
    /// while running.
    /// </summary>
    public interface ISpecifiesDualDomainDevice
    {
        string DeviceName { get; }
        /// <summary>
        /// Shown in the port column of the device listing.
        /// </summary>
        int TdmPortNumber { get; }
        ISpecifiesDualDomainChannelsConfiguration DualDomainChannelsInputConfiguration { get; }
        ISpecifiesDualDomainChannelsConfiguration DualDomainChannelsOutputConfiguration { get; }
    }
}
