/*
 * Moves selected I/O channels of the host sub-host named after SubHostId.PartitionVirtualTieLines
 * into or out of maintenance, then recomputes connection flags. The constructor finds that
 * sub-host and caches its slots. ApplyDevice enters virtual tie-line maintenance, leaves
 * dual-domain-channel maintenance, then sets each slot's and the sub-host's IsConnected. Reset
 * only enters tie-line maintenance, using the empty configuration.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRIRORA.DualDomainRouting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;

namespace DualDomainRouting
{
    /// <summary>
    /// Sets and clears maintenance on the channels of a host's sub-host and updates their connection state.
    /// </summary>
    internal sealed class SubHostMaintenanceManager : DisposableObject
    {
        private static readonly string SubHostName = SubHostId.PartitionVirtualTieLines.ToString();

        private readonly SubHost subHost;
        private readonly Slot[] slots;

        public SubHostMaintenanceManager(Host danteDeviceHostDomain)
        {
            PriroraAssert.Assert(danteDeviceHostDomain != null);
            subHost = FindSubHost(danteDeviceHostDomain);
            if (subHost == null)
            {
                throw new ArgumentException("Provided host has no Dante audio sub-host", nameof(danteDeviceHostDomain));
            }
            // Slots are captured once, so later changes to the sub-domains are not seen. Cast
            // throws InvalidCastException here if any sub-domain is not a Slot.
            slots = subHost.SubDomains.Cast<Slot>().ToArray();
        }

        [SuppressMessage("ReSharper", "ConditionIsAlwaysTrueOrFalse")]
        private static SubHost FindSubHost(Host host)
        {
            PriroraAssert.Assert(host != null);
            // The first sub-domain with a matching name is used. If it is not a SubHost, the as
            // cast yields null and the constructor throws ArgumentException.
            return host.SubDomains.FirstOrDefault(a => string.Equals(a.Name, SubHostName)) as SubHost;
        }

        public void ApplyDevice(ISpecifiesDualDomainDevice device)
        {
            PriroraAssert.Assert(device != null);
            // Order matters here. An Io picked by both selections ends up out of maintenance
            // because the exit runs second, and connection state is computed only after both
            // steps.
            EnterVirtualTieLinesMaintenance(device);
            ExitDualDomainChannelsMaintenance(device);
            UpdateConnectionState();
        }

        public void Reset()
        {
            // Disable TieLines
            EnterVirtualTieLinesMaintenance(EmptyChannelsConfiguration.Instance, IoStyle.Input);
            EnterVirtualTieLinesMaintenance(EmptyChannelsConfiguration.Instance, IoStyle.Output);
        }

        private void EnterVirtualTieLinesMaintenance(ISpecifiesDualDomainDevice device)
        {
            PriroraAssert.Assert(device != null);
            // The input configuration selects among Output ios and the output configuration among
            // Input ios. The exit method pairs them the same way.
            EnterVirtualTieLinesMaintenance(device.DualDomainChannelsInputConfiguration, IoStyle.Output);
            EnterVirtualTieLinesMaintenance(device.DualDomainChannelsOutputConfiguration, IoStyle.Input);
        }

        private void ExitDualDomainChannelsMaintenance(ISpecifiesDualDomainDevice device)
        {
            PriroraAssert.Assert(device != null);
            ExitDualDomainChannelsMaintenance(device.DualDomainChannelsInputConfiguration, IoStyle.Output);
            ExitDualDomainChannelsMaintenance(device.DualDomainChannelsOutputConfiguration, IoStyle.Input);
        }

        private void EnterVirtualTieLinesMaintenance(ISpecifiesDualDomainChannelsConfiguration configuration, IoStyle style)
        {
            // Within each slot, ios of the given style are sorted by Index before the
            // configuration's selection is applied. Each chosen Io and its direct sub-domains then
            // enter maintenance.
            foreach (var io in slots.SelectMany(slot => slot.SubDomains.Cast<Io>().Where(a => a.IOStyle == style).OrderBy(a => a.Index).SelectVirtualTieLinesChannels(configuration)))
            {
                io.EnterMaintenance();
                foreach (var domain in io.SubDomains)
                {
                    domain.EnterMaintenance();
                }
            }
        }

        private void ExitDualDomainChannelsMaintenance(ISpecifiesDualDomainChannelsConfiguration configuration, IoStyle style)
        {
            PriroraAssert.Assert(configuration != null);
            foreach (var io in slots.SelectMany(slot => slot.SubDomains.Cast<Io>().Where(a => a.IOStyle == style).OrderBy(a => a.Index).SelectDualDomainRoutingChannels(configuration)))
            {
                io.ExitMaintenance();
                foreach (Domain domain in io.SubDomains)
                {
                    domain.ExitMaintenance();
                }
            }
        }

        private void UpdateConnectionState()
        {
            foreach (var slot in slots)
            {
                // A slot counts as connected when at least one of its sub-domains is in
                // maintenance, so a slot with none in maintenance gets false.
                slot.IsConnected = slot.SubDomains.Any(a => a.IsInMaintenance());
            }
            subHost.IsConnected = slots.Any(a => a.IsConnected);
        }
    }
}
