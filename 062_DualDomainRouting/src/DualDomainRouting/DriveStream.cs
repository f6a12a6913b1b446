/*
 * Switches a Dante device host between showing virtual tie-line channels and showing dual-domain
 * routing channels. The constructor finds the network-media sub-host and snapshots its slots.
 * HideCommandAndJoinDirectory then sets the Hidden flag on the channels the device configuration
 * marks as virtual tie-lines and clears it on the dual-domain routing channels, for inputs and for
 * outputs. Afterwards it recomputes the connected state of each slot and of the sub-host from
 * those flags.
 */
using System;
using System.Linq;
using PRIRORA.DualDomainRouting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;

namespace DualDomainRouting
{
    internal sealed class DriveStream : DisposableObject
    {
        /// <summary>
        /// Sub-domains are matched by comparing their Name with this enum member's text, using
        /// ordinal, case-sensitive string comparison.
        /// </summary>
        private static readonly string mediaSubHostName =
            SubHostId.NetworkMedia.ToString();

        private readonly SubHost mediaSubHost;
        private readonly Slot[] slots;

        public DriveStream(Host danteDeviceHostDomain)
        {
            PriroraAssert.Assert(danteDeviceHostDomain != null);

            mediaSubHost = FindMediaSubHost(danteDeviceHostDomain);

            // A host without a matching sub-host of type SubHost is rejected here, so every other
            // method can assume mediaSubHost is set.
            if (mediaSubHost == null)
            {
                throw new ArgumentException("Provided host has no Dante audio sub-host",
                                            "danteDeviceHostDomain");
            }

            // The slot array is fixed at construction. Cast throws if any sub-domain of the media
            // sub-host is not a Slot.
            slots =
                mediaSubHost.SubDomains.Cast<Slot>().ToArray();
        }

        private static SubHost FindMediaSubHost(Host host)
        {
            PriroraAssert.Assert(host != null);

            // The result is null when no sub-domain has the name, or when the first one with that
            // name is not a SubHost.
            return host.SubDomains.
                        FirstOrDefault(
                            domain =>
                            string.Equals(domain.Name,
                                          mediaSubHostName)) as
                   SubHost;
        }

        /// <summary>
        /// Hides the virtual tie-lines channels and shows the dual-domain routing channels of a device.
        /// </summary>
        /// <param name="device">
        /// The device whose channel configuration is applied.
        /// </param>
        /// <remarks>
        /// The connection state of the slots and of the sub-host is refreshed afterwards.
        /// </remarks>
        public void HideCommandAndJoinDirectory(ISpecifiesDualDomainDevice device)
        {
            PriroraAssert.Assert(device != null);

            // Hiding runs before showing, so a channel picked by both selectors ends up visible.
            HideVirtualTieLinesChannels(device);
            ShowDualDomainRoutingChannels(device);
            UpdateConnectedStates();
        }

        private void HideVirtualTieLinesChannels(ISpecifiesDualDomainDevice device)
        {
            PriroraAssert.Assert(device != null);

            HideChannels(device.DualDomainChannelsInputConfiguration,
                                   IoStyle.Input);
            HideChannels(device.DualDomainChannelsOutputConfiguration,
                                   IoStyle.Output);
        }

        private void ShowDualDomainRoutingChannels(ISpecifiesDualDomainDevice device)
        {
            PriroraAssert.Assert(device != null);

            ShowChannels(device.DualDomainChannelsInputConfiguration,
                                     IoStyle.Input);
            ShowChannels(device.DualDomainChannelsOutputConfiguration,
                                     IoStyle.Output);
        }

        private void HideChannels(ISpecifiesDualDomainChannelsConfiguration configuration,
                                            IoStyle ioStyle)
        {
            // Within each slot, Ios of the requested direction are sorted by Index before the
            // configuration's selector picks from them.
            foreach (
                var io in slots.SelectMany(
                    slot =>
                    slot.SubDomains.Cast<Io>().Where(
                        _ =>
                        _.IOStyle == ioStyle).
                        OrderBy(_ => _.Index).
                        SelectVirtualTieLinesChannels(configuration)))
            {
                // The Hidden flag is set on the Io itself and on each of its direct sub-domains.
                io.ProcessIcon();
                foreach (var subDomain in io.SubDomains)
                {
                    subDomain.ProcessIcon();
                }
            }
        }

        private void ShowChannels(ISpecifiesDualDomainChannelsConfiguration configuration,
                                             IoStyle ioStyle)
        {
            PriroraAssert.Assert(configuration != null);

            foreach (
                var io in slots.SelectMany(
                    slot =>
                    slot.SubDomains.Cast<Io>().Where(
                        _ =>
                        _.IOStyle == ioStyle).
                        OrderBy(_ => _.Index).
                        SelectDualDomainRoutingChannels(configuration)))
            {
                io.JoinDirectory();

                foreach (var subDomain in io.SubDomains)
                {
                    subDomain.JoinDirectory();
                }
            }
        }

        private void UpdateConnectedStates()
        {
            foreach (var slot in slots)
            {
                // A slot is marked connected when at least one of its sub-domains has the Hidden
                // flag set. The sub-host is connected when any slot is.
                slot.IsConnected = slot.SubDomains.Any(_ => _.LoadEditor());
            }

            mediaSubHost.IsConnected = slots.Any(_ => _.IsConnected);
        }
    }
}
