/*
 * Marks which Io domains, and their channel sub-domains, of a host's Dante audio sub-host are used
 * for deployment. It then derives connection flags for each slot and for the sub-host itself. The
 * constructor finds the sub-host once and caches its slots, and PrepareForDeployment runs three
 * passes in a fixed order: mark, unmark, update connections. The marks are stored on the domain
 * objects, so marks from earlier calls stay in place unless a later pass clears them.
 */
using System;
using System.Linq;
using PRIRORA.DualDomainRouting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;

namespace DualDomainRouting
{
    internal sealed class DualDomainDeploymentMarker : DisposableObject
    {
        private readonly SubHost danteAudioSubHost;
        private readonly Slot[] slots;

        public DualDomainDeploymentMarker(Host danteDeviceHostDomain)
        {
            PriroraAssert.Assert(danteDeviceHostDomain != null);
            // The sub-host is matched by its Name against the AudioI identifier's string form, and
            // a host without such a sub-host is rejected.
            danteAudioSubHost = FindDanteAudioSubHost(danteDeviceHostDomain);
            if (danteAudioSubHost == null)
                throw new ArgumentException("Provided host has no Dante audio sub-host",
                    "danteDeviceHostDomain");
            // The slots are cached once; Cast throws if any sub-domain of the sub-host is not a
            // Slot.
            slots = danteAudioSubHost.SubDomains.Cast<Slot>().ToArray();
        }

        private static readonly string DanteAudioSubHostName = SubHostId.AudioI.ToString();

        private static SubHost FindDanteAudioSubHost(Host host)
        {
            PriroraAssert.Assert(host != null);
            return host.SubDomains.FirstOrDefault(domain => string.Equals(domain.Name, DanteAudioSubHostName)) as SubHost;
        }

        /// <summary>
        /// The unmark pass runs after the mark pass, so an Io picked by both selections ends up
        /// unmarked. The connection flags are computed last so they reflect the final marks.
        /// </summary>
        public void PrepareForDeployment(ISpecifiesDualDomainDevice device)
        {
            PriroraAssert.Assert(device != null);
            MarkVirtualTieLinesChannels(device);
            UnmarkDualDomainRoutingChannels(device);
            UpdateConnectedStates();
        }

        private void MarkVirtualTieLinesChannels(ISpecifiesDualDomainDevice device)
        {
            PriroraAssert.Assert(device != null);
            // The input configuration is paired with Output-style Ios, and the output
            // configuration with Input-style Ios.
            MarkVirtualTieLinesChannels(device.DualDomainChannelsInputConfiguration, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Output);
            MarkVirtualTieLinesChannels(device.DualDomainChannelsOutputConfiguration, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Input);
        }

        private void UnmarkDualDomainRoutingChannels(ISpecifiesDualDomainDevice device)
        {
            PriroraAssert.Assert(device != null);
            UnmarkDualDomainRoutingChannels(device.DualDomainChannelsInputConfiguration, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Output);
            UnmarkDualDomainRoutingChannels(device.DualDomainChannelsOutputConfiguration, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Input);
        }

        private void MarkVirtualTieLinesChannels(ISpecifiesDualDomainChannelsConfiguration channelsConfiguration, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle ioStyle)
        {
            // For each slot, the Ios of the given style are sorted by Index before the selection
            // extension chooses among them, so the selection sees them in index order.
            foreach (var io in slots.SelectMany(delegate (Slot c)
            {
                return c.SubDomains.Cast<Io>().Where(delegate (Io i)
                {
                    return i.IOStyle == ioStyle;
                }).OrderBy(i => i.Index).SelectVirtualTieLinesChannels(channelsConfiguration);
            })) {
                // The Io is marked and so is every channel under it, which keeps the two levels
                // consistent.
                io.MarkForDeployment();
                foreach (var channel in io.SubDomains)
                    channel.MarkForDeployment();
            }
        }

        private void UnmarkDualDomainRoutingChannels(ISpecifiesDualDomainChannelsConfiguration channelsConfiguration, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle ioStyle)
        {
            PriroraAssert.Assert(channelsConfiguration != null);
            foreach (var io in slots.SelectMany(delegate (Slot c)
            {
                return c.SubDomains.Cast<Io>().Where(delegate (Io i)
                {
                    return i.IOStyle == ioStyle;
                }).OrderBy(i => i.Index).SelectDualDomainRoutingChannels(channelsConfiguration);
            })) {
                // This mirrors the mark pass and clears the Io together with all of its channels.
                io.UnmarkForDeployment();
                foreach (var channel in io.SubDomains)
                    channel.UnmarkForDeployment();
            }
        }

        private void UpdateConnectedStates()
        {
            // A slot counts as connected when at least one of its direct sub-domains is marked.
            // For example, a slot with three Ios of which one is marked gets IsConnected = true.
            foreach (var slot in slots)
                slot.IsConnected = (slot.SubDomains.Any(domain => domain.IsMarkedForDeployment()));

            // The sub-host is connected when any slot is connected, so this must run after the
            // slot loop.
            danteAudioSubHost.IsConnected = (slots.Any(slot => slot.IsConnected));
        }
    }
}
