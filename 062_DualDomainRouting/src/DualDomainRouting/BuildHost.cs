/*
 * Sets and clears the NotShown layer flag on the channel domains of a host's Dante sub-host,
 * following dual-domain channel configurations, and then derives connected state from those flags.
 * The constructor finds the sub-host by name and takes a snapshot of its slots once, and every
 * later pass walks that snapshot. Build applies a device's virtual tie-line selection, then clears
 * the flag on its dual-domain selection, then recomputes connected state. As a result, a channel
 * chosen by both selections ends up without the flag. DefaultChannelsConfiguration supplies a
 * shared configuration for the parameterless marking pass.
 */
namespace DualDomainRouting
{
    using System;
    using System.Linq;

    using PRIRORA.DualDomainRouting;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;

    using SubHostId = PRIRORA.TempestDante.IODevice.SubHostId;

    /// <summary>
    /// Builds <c>configDomain</c>s representing <c>DualDomainDevice</c> channels from a <c>IoDevice</c> representing a Dante
    /// device.
    /// </summary>
    internal sealed class DualDomainChannelsBuilder : DisposableObject
    {
        private readonly SubHost danteDeviceHostDomain;

        private readonly Slot[] slots;

        private static readonly string danteSubHostName = SubHostId.Rensavia67.ToString();

        public DualDomainChannelsBuilder(Host host)
        {
            PriroraAssert.Assert(host != null);

            // Construction fails with ArgumentException when the host has no sub-host of the
            // expected name, or when the match is not a SubHost.
            danteDeviceHostDomain = FindDanteSubHost(host) ??
                              throw new ArgumentException(
                                  @"Provided host has no Dante audio sub-host",
                                  nameof(danteDeviceHostDomain));

            // Cast throws if any sub-domain is not a Slot. ToArray fixes the slot set, so slots
            // added to the sub-host later are not visited.
            slots = danteDeviceHostDomain.SubDomains.Cast<Slot>().ToArray();
        }

        private static SubHost FindDanteSubHost(Host host)
        {
            PriroraAssert.Assert(host != null);

            // Matching is by exact, case-sensitive name against the Rensavia67 sub-host id; the as-cast
            // yields null when the match is not a SubHost, which the constructor then turns into
            // an exception.
            return host.SubDomains.FirstOrDefault(_ => string.Equals(_.Name, danteSubHostName)) as SubHost;
        }

        public void Build(ISpecifiesDualDomainDevice device)
        {
            PriroraAssert.Assert(device != null);

            MarkVirtualTieLineChannels(device);
            UnmarkDualDomainChannels(device);

            // Connected state is recomputed only here, so the parameterless marking pass leaves it
            // unchanged.
            UpdateConnectedState();
        }

        /// <summary>Builds the available channels to form a virtual tie line.</summary>
        public void MarkVirtualTieLineChannels()
        {
            // Both IO styles are marked with the same default configuration. The device overload
            // differs: it pairs the input configuration with Dante channels and the output
            // configuration with TDM channels.
            MarkVirtualTieLineChannels(
                DefaultChannelsConfiguration.Instance,
                RoutingAssignerArgs.IoStyle.Tdm);

            MarkVirtualTieLineChannels(
                DefaultChannelsConfiguration.Instance,
                RoutingAssignerArgs.IoStyle.Dante);
        }

        private void MarkVirtualTieLineChannels(ISpecifiesDualDomainDevice device)
        {
            PriroraAssert.Assert(device != null);

            MarkVirtualTieLineChannels(
                device.DualDomainChannelsInputConfiguration,
                RoutingAssignerArgs.IoStyle.Dante);

            MarkVirtualTieLineChannels(
                device.DualDomainChannelsOutputConfiguration,
                RoutingAssignerArgs.IoStyle.Tdm);
        }

        private void UnmarkDualDomainChannels(ISpecifiesDualDomainDevice device)
        {
            PriroraAssert.Assert(device != null);

            UnmarkDualDomainChannels(
                device.DualDomainChannelsInputConfiguration,
                RoutingAssignerArgs.IoStyle.Dante);

            UnmarkDualDomainChannels(
                device.DualDomainChannelsOutputConfiguration,
                RoutingAssignerArgs.IoStyle.Tdm);
        }

        private void MarkVirtualTieLineChannels(
            ISpecifiesDualDomainChannelsConfiguration configuration,
            RoutingAssignerArgs.IoStyle ioStyle)
        {
            // Add the DualDomain channels
            foreach (var i in slots.SelectMany(slot =>
                                slot.SubDomains.Cast<Io>()
                                 .Where(domain => domain.IOStyle == ioStyle)
                                 .OrderBy(_ => _.Index)
                                 .SelectVirtualTieLinesChannels(configuration)))
            {
                // Channels are taken slot by slot, and each slot's channels are sorted by Index
                // before selection. The selected channel and its direct sub-domains get the flag,
                // while deeper levels are left as they are.
                i.MarkForPublication();

                foreach (var x in i.SubDomains)
                {
                    x.MarkForPublication();
                }
            }
        }


        private void UnmarkDualDomainChannels(
            ISpecifiesDualDomainChannelsConfiguration configuration,
            RoutingAssignerArgs.IoStyle ioStyle)
        {
            PriroraAssert.Assert(configuration != null);

            // Add the DualDomain channels
            foreach (var i in slots.SelectMany(slot =>
                                               slot.SubDomains.Cast<Io>()
                                                .Where(_ => _.IOStyle == ioStyle)
                                                .OrderBy(_ => _.Index)
                                                .SelectDualDomainRoutingChannels(configuration)))
            {
                // Clears the flag on the selected channel and its direct sub-domains, mirroring
                // the marking pass.
                i.UnmarkForPublication();

                foreach (var x in i.SubDomains)
                {
                    x.UnmarkForPublication();
                }
            }
        }

        /// <summary>
        /// Marks the configDomain as connected if <i>any</i> sub-domains are connected.
        /// </summary>
        private void UpdateConnectedState()
        {
            foreach (var i in slots)
            {
                // A slot counts as connected when at least one direct sub-domain carries the flag,
                // and the host is connected when any slot is. Example: with two slots, where one
                // holds a single flagged channel, that slot and the host become true and the other
                // slot becomes false.
                i.IsConnected = i.SubDomains.Any(_ => _.IsMarkedForPublication());
            }

            danteDeviceHostDomain.IsConnected = slots.Any(_ => _.IsConnected);
        }
    }

    /// <summary>
    /// Neither property is ever assigned, so ChannelCount and StartingChannelOffset both read as 0
    /// on every instance.
    /// </summary>
    internal class DefaultChannelsConfiguration : ISpecifiesDualDomainChannelsConfiguration
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="DefaultChannelsConfiguration"/> class.
        /// </summary>
        public DefaultChannelsConfiguration()
        {
        }

        /// <summary>
        /// Lazy in its default mode builds the instance on first access, thread-safely, through the
        /// public parameterless constructor.
        /// </summary>
        private static readonly Lazy<DefaultChannelsConfiguration> instance = new Lazy<DefaultChannelsConfiguration>();

        /// <summary>
        /// Gets the shared channel configuration.
        /// </summary>
        public static DefaultChannelsConfiguration Instance => instance.Value;

        /// <inheritdoc />
        public ushort ChannelCount { get; }

        /// <inheritdoc />
        public ushort StartingChannelOffset { get; }
    }
}
