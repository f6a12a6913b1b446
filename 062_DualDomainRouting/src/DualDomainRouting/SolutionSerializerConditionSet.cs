using System;
using System.Linq;

using PRIRORA.DualDomainRouting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;

using static PRIRORA.UtilsLib.PriroraAssert;

namespace DualDomainRouting
{
    /// <summary>
    /// Maintains the emulation and connection state of the hosted Danté audio sub-host's channels.
    /// </summary>
    internal sealed class SolutionSerializerConditionSet : DisposableObject
    {
        /// <summary>
        /// The name of the IODS Software Mapping Table domain representing the hosted and hosting
        /// Danté software.
        /// </summary>
        private static readonly string danteAudioSubHostName = SubHostId.DanteAudioDevice.ToString();

        /// <summary>
        /// The Dante audio sub-host.
        /// </summary>
        private readonly SubHost danteAudioSubHost;

        /// <summary>
        /// The slots of the Dante audio sub-host.
        /// </summary>
        private readonly Slot[] slots;

        /// <summary>
        /// Initializes a new instance of the <see cref="SolutionSerializerConditionSet"/> class.
        /// </summary>
        /// <param name="danteDeviceHostDomain">
        /// The Dante software device host domain.
        /// </param>
        public SolutionSerializerConditionSet(Host danteDeviceHostDomain)
        {
            Assert(danteDeviceHostDomain != null);

            // A missing sub-host is reported as an ArgumentException below, not as a null
            // reference later.
            this.danteAudioSubHost = GetDanteAudioSubHost(danteDeviceHostDomain);

            if (this.danteAudioSubHost == null)
            {
                throw new ArgumentException(
                    "Provided host has no Dante audio sub-host",
                    nameof(danteDeviceHostDomain));
            }

            // Cast throws if any sub-domain is not a Slot; the array is taken once, so slots added
            // to the sub-host later are not seen.
            this.slots = this.danteAudioSubHost.SubDomains.Cast<Slot>().ToArray();
        }

        /// <summary>
        /// Tries to get the Dante audio sub-host.
        /// </summary>
        /// <param name="danteDeviceHost">
        /// The Dante software device host.
        /// </param>
        /// <returns>
        /// The Dante audio sub-host or null if none is available.
        /// </returns>
        private static SubHost GetDanteAudioSubHost(Host danteDeviceHost)
        {
            Assert(danteDeviceHost != null);
            // Ordinal, case-sensitive comparison against the sub-host id's enum name.
            Func<Domain, bool> isDanteAudioSubHost = domain => string.Equals(domain.Name, danteAudioSubHostName);

            // Returns null both when no domain matches and when the matching domain is not a
            // SubHost.
            return danteDeviceHost.SubDomains.FirstOrDefault(isDanteAudioSubHost) as SubHost;
        }

        /// <summary>
        /// Updates extended software domain per device routing information.
        /// </summary>
        public void ProcessToolbarAndPublishAssistant(ISpecifiesDualDomainDevice device)
        {
            Assert(device != null);

            // Order matters: emulator marks are set first, then cleared for routing channels, so a
            // channel selected by both ends up unmarked; connection status is read last from the
            // final marks.
            this.UpdateVirtualTieLinesChannels(device);
            this.UpdateDualDomainRoutingChannels(device);
            this.UpdateConnectionStatus();
        }

        private void UpdateVirtualTieLinesChannels(ISpecifiesDualDomainDevice device)
        {
            Assert(device != null);

            this.UpdateVirtualTieLinesChannels(
                device.DualDomainChannelsInputConfiguration,
                RoutingAssignerArgs.IoStyle.Input);

            this.UpdateVirtualTieLinesChannels(
                device.DualDomainChannelsOutputConfiguration,
                RoutingAssignerArgs.IoStyle.Output);
        }

        private void UpdateDualDomainRoutingChannels(ISpecifiesDualDomainDevice device)
        {
            Assert(device != null);

            this.UpdateDualDomainRoutingChannels(
                device.DualDomainChannelsInputConfiguration,
                RoutingAssignerArgs.IoStyle.Input);

            this.UpdateDualDomainRoutingChannels(
                device.DualDomainChannelsOutputConfiguration,
                RoutingAssignerArgs.IoStyle.Output);
        }

        /// <summary>
        /// Marks the virtual tie lines channels as emulators.
        /// </summary>
        /// <param name="configuration">
        /// The dual-domain signal flow configuration.
        /// </param>
        /// <param name="ioStyle">
        /// The signal flow direction.
        /// </param>
        private void UpdateVirtualTieLinesChannels(
            ISpecifiesDualDomainChannelsConfiguration configuration,
            RoutingAssignerArgs.IoStyle ioStyle)
        {
            // Channels are ordered by Index within each slot so the selectors can match them
            // positionally against the configuration.
            var channels = this.slots.SelectMany(
                slot => slot.SubDomains
                    .Cast<Io>()
                    .Where(io => io.IOStyle == ioStyle)
                    .OrderBy(io => io.Index)
                    .SelectVirtualTieLinesChannels(configuration));

            foreach (var channel in channels)
            {
                // The channel and every sub-domain are marked, so their flags stay consistent.
                channel.HideEmulator();

                foreach (var subDomain in channel.SubDomains)
                {
                    subDomain.HideEmulator();
                }
            }
        }

        /// <summary>
        /// Unmarks the dual-domain routing channels as emulators.
        /// </summary>
        /// <param name="configuration">
        /// The dual-domain signal flow configuration.
        /// </param>
        /// <param name="ioStyle">
        /// The signal flow direction.
        /// </param>
        private void UpdateDualDomainRoutingChannels(
            ISpecifiesDualDomainChannelsConfiguration configuration,
            RoutingAssignerArgs.IoStyle ioStyle)
        {
            Assert(configuration != null);

            var channels = this.slots.SelectMany(
                slot => slot.SubDomains
                    .Cast<Io>()
                    .Where(io => io.IOStyle == ioStyle)
                    .OrderBy(io => io.Index)
                    .SelectDualDomainRoutingChannels(configuration));

            foreach (var channel in channels)
            {
                // Clears the flag on the channel and on every sub-domain, mirroring the marking
                // pass.
                channel.PublishAssistant();

                foreach (var subDomain in channel.SubDomains)
                {
                    subDomain.PublishAssistant();
                }
            }
        }

        /// <summary>
        /// Updates extended software domain per-device and per-host status.
        /// </summary>
        private void UpdateConnectionStatus()
        {
            foreach (var slot in this.slots)
            {
                // A slot counts as connected when any sub-domain carries the emulator flag; a slot
                // with no sub-domains is not connected.
                slot.IsConnected = slot.SubDomains.Any(domain => domain.DeleteStore());
            }

            // The sub-host is connected only if at least one slot is; with no slots it is
            // disconnected.
            this.danteAudioSubHost.IsConnected = this.slots.Any(slot => slot.IsConnected);
        }
    }
}
