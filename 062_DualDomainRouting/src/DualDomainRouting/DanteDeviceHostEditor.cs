/*
 * Marks channel domains under a host's Dante audio sub-host as managed by the user application, or
 * clears that mark, according to a device's dual-domain channel configurations, and then
 * recomputes the connection flags above them. The constructor finds the sub-host and takes its
 * slots once. ApplyDeviceConfiguration then runs a register pass, an unregister pass and a
 * connection-state pass over those slots, in that order, each covering inputs (Rx) and outputs
 * (Tx). The managed mark lives in each domain's Layers flags, which the Register and Unregister
 * extensions set and clear.
 */
using System;
using System.Linq;
using PRIRORA.DualDomainRouting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;

namespace DualDomainRouting
{
    /// <summary>
    /// Provides change management for the Dante audio sub-host of a device host.
    /// Channels carrying virtual tie lines are registered as managed by the user application,
    /// dual-domain routing channels are unregistered, and the connection states of the slots
    /// and the sub-host are updated. All objects participating in routes must implement
    /// <see cref="ISpecifiesDualDomainDevice"/> to provide their channel configurations.
    /// </summary>
    internal sealed class DanteDeviceHostEditor : DisposableObject
    {
        #region Private Static Fields

        /// <summary>
        /// Matched by exact, case-sensitive name against each direct sub-domain of the host.
        /// </summary>
        private static readonly string DanteAudioSubHostName = SubHostId.DanteAudio.ToString();

        #endregion

        #region Private Instance Fields

        private readonly SubHost danteAudioSubHost;

        private readonly Slot[] slots;

        #endregion

        #region Construction

        public DanteDeviceHostEditor(Host danteDeviceHostDomain)
        {
            PriroraAssert.Assert(danteDeviceHostDomain != null);
            // Null here covers two cases: no sub-domain has the Dante audio name, or the match is
            // not a SubHost. Both end in the exception below.
            danteAudioSubHost = GetDanteAudioSubHost(danteDeviceHostDomain);
            if (danteAudioSubHost == null)
            {
                throw new ArgumentException("Provided host has no Dante audio sub-host", nameof(danteDeviceHostDomain));
            }
            // Cast throws if any child of the sub-host is not a Slot. The array fixes the set of
            // slots for the life of the editor, so slots added to the sub-host later are not
            // visited.
            slots = danteAudioSubHost.SubDomains.Cast<Slot>().ToArray();
        }

        #endregion


        #region Private Static methods

        /// <summary>
        /// Extracts the Dante audio sub-host from the specified host.
        /// </summary>

        private static SubHost GetDanteAudioSubHost(Host danteDeviceHostDomain)
        {
            PriroraAssert.Assert(danteDeviceHostDomain != null);

            return danteDeviceHostDomain.SubDomains.FirstOrDefault(domain => String.Equals(domain.Name, DanteAudioSubHostName)) as SubHost;
        }

        #endregion
        #region Private Instance methods

        /// <summary>
        /// Applies the channel configurations of the specified device.
        /// </summary>

        public void ApplyDeviceConfiguration(ISpecifiesDualDomainDevice device)
        {
            PriroraAssert.Assert(device != null);
            // Unregistering runs after registering, so an Io picked by both the tie-line selector
            // and the dual-domain selector ends up unregistered.
            RegisterVirtualTieLines(device);
            UnregisterDualDomainRoutingChannels(device);
            // Must come last, because it reads the flags that the two passes just set or cleared.
            UpdateConnectionStates();
        }

        private void RegisterVirtualTieLines(ISpecifiesDualDomainDevice device)
        {
            PriroraAssert.Assert(device != null);

            RegisterVirtualTieLines(device.DualDomainChannelsInputConfiguration, RoutingAssignerArgs.IoStyle.Rx);
            RegisterVirtualTieLines(device.DualDomainChannelsOutputConfiguration, RoutingAssignerArgs.IoStyle.Tx);
        }

        private void UnregisterDualDomainRoutingChannels(ISpecifiesDualDomainDevice device)
        {
            PriroraAssert.Assert(device != null);

            UnregisterDualDomainRoutingChannels(device.DualDomainChannelsInputConfiguration, RoutingAssignerArgs.IoStyle.Rx);
            UnregisterDualDomainRoutingChannels(device.DualDomainChannelsOutputConfiguration, RoutingAssignerArgs.IoStyle.Tx);
        }

        private void RegisterVirtualTieLines(
            ISpecifiesDualDomainChannelsConfiguration configuration,
            RoutingAssignerArgs.IoStyle ioStyle)
        {
            // Within each slot, Ios of the given direction are ordered by Index before the
            // configuration selects tie-line channels. Slots keep their array order.
            foreach (var IoHandle in slots
                .SelectMany(slot => slot.SubDomains
                    .Cast<Io>()
                    .Where(io => io.IOStyle == ioStyle)
                    .OrderBy(io => io.Index)
                    .SelectVirtualTieLinesChannels(configuration)))
            {
                IoHandle.Register();
                // Only the direct sub-domains of the selected Io are registered; deeper levels are
                // left unchanged.
                foreach (var VirtualTieLineChannelDomain in IoHandle.SubDomains)
                {
                    VirtualTieLineChannelDomain.Register();
                }
            }
        }

        private void UnregisterDualDomainRoutingChannels(ISpecifiesDualDomainChannelsConfiguration configuration,
            RoutingAssignerArgs.IoStyle ioStyle)
        {
            PriroraAssert.Assert(configuration != null);

            foreach (var IoHandle in slots
                .SelectMany(slot => slot.SubDomains
                    .Cast<Io>()
                    .Where(io => io.IOStyle == ioStyle)
                    .OrderBy(io => io.Index)
                    .SelectDualDomainRoutingChannels(configuration)))
            {
                IoHandle.Unregister();
                foreach (var VirtualTieLineChannelDomain in IoHandle.SubDomains)
                {
                    // Mirrors the register loop, clearing the flag on the Io and on each of its
                    // direct sub-domains.
                    VirtualTieLineChannelDomain.Unregister();
                }
            }
        }

        private void UpdateConnectionStates()
        {
            foreach (var SlotDomain in slots)
            {
                // A slot is connected when any direct child carries the flag. For example, a slot
                // with Io A registered and Io B unregistered becomes connected, and a slot with no
                // children becomes disconnected.
                SlotDomain.IsConnected =
                    SlotDomain.SubDomains.Any(domain => domain.IsRegistered());
            }

            // The sub-host follows the same rule one level up, so it is disconnected only when
            // every slot is.
            danteAudioSubHost.IsConnected = slots.Any(slot => slot.IsConnected);
        }

        #endregion
    }
}
