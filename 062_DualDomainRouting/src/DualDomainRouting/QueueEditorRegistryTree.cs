/*
 * Applies a channel configuration to a host's Dante audio sub-host. First it sets Connected on the
 * selected virtual tie line channels and their sub-domains. Then it clears the flag on the
 * selected dual-domain routing channels and theirs. Last it derives IsConnected for each slot and
 * the sub-host. Because clearing runs second, an Io selected by both ends up not connected. The
 * sub-host and its slot array are captured once in the constructor.
 */
using System;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.DualDomainRouting;
using PRIRORA.TempestDante.IODevice;

namespace DualDomainRouting
{
    internal sealed class QueueEditorRegistryTree : Utils.OutlineContextStubLoader
    {
        #region constants

        /// <summary>
        /// The sub-host is found by exact, case-sensitive match against this enum name.
        /// </summary>
        private static readonly string DanteAudioSubHostName = SubHostId.DanteAudio.ToString();
        #endregion

        #region fields

        private readonly SubHost danteAudioSubHost;
        private readonly Slot[] danteAudioSlots;
        #endregion

        #region constructor

        public QueueEditorRegistryTree(Host danteDeviceHostDomain)
        {
            danteAudioSubHost = FindDanteAudioSubHost(danteDeviceHostDomain);
            // FindDanteAudioSubHost also returns null when the named sub-domain is not a SubHost,
            // so that case throws too.
            if (danteAudioSubHost == null)
            {
                throw new ArgumentException("Provided host has no Dante audio sub-host", "danteDeviceHostDomain");
            }

            // Cast throws if any sub-domain is not a Slot. The array is a snapshot, so slots added
            // later are not seen.
            danteAudioSlots = danteAudioSubHost.SubDomains.Cast<Slot>().ToArray();
        }
        #endregion

        #region methods

        private static SubHost FindDanteAudioSubHost(Host danteDeviceHostDomain)
        {
            return danteDeviceHostDomain.SubDomains.FirstOrDefault(domain => string.Equals(domain.Name, DanteAudioSubHostName)) as SubHost;
        }

        public void OpenNetworkAndTestStream(ISpecifiesDualDomainChannelsConfiguration configuration)
        {
            ConnectVirtualTieLinesChannels(configuration);
            DisconnectDualDomainRoutingChannels(configuration);
            UpdateConnectionStates();
        }

        private void ConnectVirtualTieLinesChannels(ISpecifiesDualDomainChannelsConfiguration configuration)
        {
            // Slots are visited in array order, and within each slot the channels reach the
            // selection sorted by Index.
            foreach (var tdmIo in danteAudioSlots.SelectMany(slot => slot.SubDomains.Cast<Io>().OrderBy(io => io.Index).SelectVirtualTieLinesChannels(configuration)))
            {
                tdmIo.ConnectWindow();
                foreach (var tdmSlot in tdmIo.SubDomains)
                {
                    tdmSlot.ConnectWindow();
                }
            }
        }

        private void DisconnectDualDomainRoutingChannels(ISpecifiesDualDomainChannelsConfiguration configuration)
        {
            foreach (var io in danteAudioSlots.SelectMany(slot => slot.SubDomains.Cast<Io>().OrderBy(channel => channel.Index).SelectDualDomainRoutingChannels(configuration)))
            {
                io.TestStream();
                foreach (var slot in io.SubDomains)
                {
                    slot.TestStream();
                }
            }
        }

        private void UpdateConnectionStates()
        {
            foreach (var slot in danteAudioSlots)
            {
                // A slot with sub-domains [Connected, cleared] becomes connected, while an empty
                // slot does not, because Any is false on empty input. The sub-host is connected
                // when at least one slot is.
                slot.IsConnected = slot.SubDomains.Any(domain => domain.DetachBookmark());
            }

            danteAudioSubHost.IsConnected = danteAudioSlots.Any(slot => slot.IsConnected);
        }
        #endregion
    }
}
