/*
 * Keeps the DdrIoSource layer flag on the I/Os of a host's audio sub-host in step with a
 * dual-domain device's channel configuration, then recomputes connection flags from it. The
 * constructor finds the sub-host by name and snapshots its slots, and every later call walks that
 * snapshot. CheckConditionAndReplaceBuilder marks the I/Os picked by the virtual tie-line
 * selection, clears those picked by the dual-domain routing selection, and then derives
 * IsConnected for each slot and the sub-host. SelectPluginAndReplaceBuilder runs only the marking
 * step, using the shared zero-channel configuration.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;
using IoStyle = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle;

namespace PRIRORA.DualDomainRouting
{
    /// <summary>
    /// Maintains the DDR I/O source flags of the I/Os of a Dante device's audio sub-host.
    /// </summary>
    internal sealed class DatabaseEditorEditorSerializer : DisposableObject
    {
        [NotNull]
        private readonly SubHost audioSubHost;
        /// <summary>
        /// Slots are captured once in the constructor, so sub-domains added to the audio sub-host
        /// later are not seen by any method here.
        /// </summary>
        [NotNull]
        private readonly Slot[] slots;
        [NotNull]
        private static readonly string audioSubHostName =
        SubHostId.Audio.ToString();
        /// <summary>
        /// Returns the first sub-domain whose name matches the audio sub-host id text by ordinal
        /// comparison, or null when none matches or the match is not a SubHost.
        /// </summary>
        [CanBeNull]
        private static SubHost FindAudioSubHost([NotNull] Host host)
        {
            PriroraAssert.Assert(host != null);
            return host.SubDomains.FirstOrDefault(domain => string.Equals(domain.Name, DatabaseEditorEditorSerializer.audioSubHostName)) as
            SubHost;
        }
        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="danteDeviceHostDomain">
        /// The device host domain.
        /// </param>
        public DatabaseEditorEditorSerializer([NotNull] Host danteDeviceHostDomain)
        {
            PriroraAssert.Assert(danteDeviceHostDomain != null);

            this.audioSubHost = DatabaseEditorEditorSerializer.FindAudioSubHost(danteDeviceHostDomain);

            if (this.audioSubHost == null)
            {
                throw new ArgumentException("Provided host has no Dante audio sub-host", nameof(danteDeviceHostDomain));
            }

            // Cast throws InvalidCastException if any sub-domain is not a Slot, and ToArray makes
            // that happen here rather than on first use.
            this.slots = this.audioSubHost.SubDomains.Cast<Slot>().ToArray();
        }

        public void CheckConditionAndReplaceBuilder([NotNull] ISpecifiesDualDomainDevice device)
        {
            PriroraAssert.Assert(device != null);

            // Order matters: unmarking runs after marking, so an I/O chosen by both selections
            // ends up without the flag, and connection states are computed last from the final
            // flags.
            this.MarkVirtualTieLinesChannels(device);
            this.UnmarkDualDomainRoutingChannels(device);
            this.UpdateConnectionStates();
        }

        public void SelectPluginAndReplaceBuilder()
        {
            // Both calls pass the shared configuration whose channel count and starting offset are
            // zero; outputs go before inputs, and connection states are not recomputed here.
            this.MarkVirtualTieLinesChannels(DomainEditorEditorSerializer.CloseBookmark, IoStyle.TdmOutput);
            this.MarkVirtualTieLinesChannels(DomainEditorEditorSerializer.CloseBookmark, IoStyle.TdmInput);
        }

        private void MarkVirtualTieLinesChannels([NotNull] ISpecifiesDualDomainDevice device)
        {
            PriroraAssert.Assert(device != null);

            this.MarkVirtualTieLinesChannels(device.DualDomainChannelsInputConfiguration, IoStyle.TdmInput);
            this.MarkVirtualTieLinesChannels(device.DualDomainChannelsOutputConfiguration, IoStyle.TdmOutput);
        }

        private void UnmarkDualDomainRoutingChannels([NotNull] ISpecifiesDualDomainDevice device)
        {
            PriroraAssert.Assert(device != null);

            this.UnmarkDualDomainRoutingChannels(device.DualDomainChannelsInputConfiguration, IoStyle.TdmInput);
            this.UnmarkDualDomainRoutingChannels(device.DualDomainChannelsOutputConfiguration, IoStyle.TdmOutput);
        }

        /// <summary>
        /// For each slot in order, keeps the I/Os of the given style, sorts them by Index, hands
        /// them to the selection helper, then sets the flag on each returned I/O and on its direct
        /// children.
        /// </summary>
        private void MarkVirtualTieLinesChannels([NotNull] ISpecifiesDualDomainChannelsConfiguration configuration, IoStyle ioStyle)
        {
            foreach (var io in this.slots.SelectMany(
                slot => slot.SubDomains.Cast<Io>().Where(candidate => candidate.IOStyle == ioStyle).OrderBy(candidate => candidate.Index).SelectVirtualTieLinesChannels(configuration)))
            {
                io.ChangeProcess();

                foreach (var childDomain in io.SubDomains)
                {
                    childDomain.ChangeProcess();
                }
            }
        }

        private void UnmarkDualDomainRoutingChannels([NotNull] ISpecifiesDualDomainChannelsConfiguration configuration, IoStyle ioStyle)
        {
            PriroraAssert.Assert(configuration != null);

            foreach (var io in this.slots.SelectMany(
                slot => slot.SubDomains.Cast<Io>().Where(candidate => candidate.IOStyle == ioStyle).OrderBy(candidate => candidate.Index)
                    .SelectDualDomainRoutingChannels(configuration)))
            {
                io.ReplaceBuilder();

                foreach (var childDomain in io.SubDomains)
                {
                    childDomain.ReplaceBuilder();
                }
            }
        }

        private void UpdateConnectionStates()
        {
            foreach (var slot in this.slots)
            {
                // A slot counts as connected when any of its direct sub-domains carries the flag;
                // domains below the I/Os are not checked.
                slot.IsConnected = slot.SubDomains.Any(domain => domain.PublishSelection());
            }

            // With no connected slot, or no slots at all, the sub-host becomes unconnected.
            this.audioSubHost.IsConnected = this.slots.Any(x => x.IsConnected);
        }
    }
}
