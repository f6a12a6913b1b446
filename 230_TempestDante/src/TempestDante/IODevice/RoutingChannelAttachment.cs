namespace PRIRORA.TempestDante.IODevice
{
    using System.Collections.Generic;
    using System.Linq;

    using SolteRen.Routing;

    using PRIRORA.DanteDotNet.Routing;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.TempestDante;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Utility class for use by the delegates configured during construction of a <see cref="Routing.RoutingInstance{TRoutingChannel,TChannelDriver,TFactory,TRoutingChannelWriter}"/>.
    /// </summary>
    internal static class RoutingChannelAttachment
    {
        /// <summary>
        /// Associates the audio channel drivers contained by a device that are currently attached to a Dante device
        /// with the routing channels provided for their use, discovers audio channel drivers that remain unattached to the device, and discovers routing
        /// channels that remain unused.
        /// </summary>
        /// <typeparam name="TRoutingChannel">The type of object with which a Dante device instance models its routing channels.</typeparam>
        /// <param name="audioChannelDriversProvider">
        /// Identifies, through its <see cref="IProvidesAudioChannelDrivers.RoutingMappedChannels" /> property, the device
        /// channel drivers for which new routing channel assignments are to be applied.
        /// </param>
        /// <param name="routingChannels">
        /// The complete set of routing channels, organized by device channel type, managed by a routing instance and an
        /// indication of which of them are presently in use by a Dante device.
        /// </param>
        /// <param name="danteChannelRangeSpecifier">
        /// Specifies a portion of the complete routing channel set for which device channel attachments are to be applied.
        /// </param>
        /// <returns>
        /// The set of device channel drivers belonging to the specified device whose routing channel attachment was
        /// removed or changed.
        /// </returns>
        public static List<DanteDeviceIO> ApplyRoutingChannelAttachments<TRoutingChannel>(
            this IProvidesAudioChannelDrivers audioChannelDriversProvider,
            DeviceChannels<TRoutingChannel> routingChannels,
            RangeSpecifier danteChannelRangeSpecifier)
            where TRoutingChannel : Channel
        {
            PriroraAssert.Assert(danteChannelRangeSpecifier != null, "danteChannelRangeSpecifier != null");
            PriroraAssert.Assert(routingChannels != null, "routingChannels != null");
            PriroraAssert.Assert(audioChannelDriversProvider != null, "audioChannelDriversProvider != null");

            // First, pick routing channels for which device channel drivers are switching to them.
            var channelsToAttach = danteChannelRangeSpecifier.SelectRange(routingChannels.AllChannels).ToArray();
            // Zip stops at the shorter sequence, so if the selected range and
            // RoutingMappedChannels differ in length, the excess on either side stays unpaired.
            // For example, 8 selected channels and 6 mapped drivers give 6 attachments.
            // ToDictionary throws if the same driver appears twice.
            var attachments = channelsToAttach.Zip(
                audioChannelDriversProvider.RoutingMappedChannels,
                (routingChannel, channelDriver) => new AddinQueueOutlineAttribute<TRoutingChannel, DanteDeviceIO>(routingChannel, channelDriver)).ToDictionary(
                pair => pair.channelDriver,
                pair => pair.routingChannel);

            var netIOsToAssociateWithNewRouting = new List<DanteDeviceIO>();

            // Any driver of the device that got no routing channel in this range loses its
            // attachment, even if it was attached before. It is always added to the returned list,
            // including when it had no routing channel to begin with.
            foreach (var netIOForWhichARoutingChannelWillBeDisassociated in audioChannelDriversProvider.AllChannels.Where(channelDriver => !attachments.ContainsKey(channelDriver)))
            {
                netIOForWhichARoutingChannelWillBeDisassociated.RoutingChannel = null;

                // ReSharper disable once EventExceptionNotDocumented
                var component = netIOForWhichARoutingChannelWillBeDisassociated.NetComponents.FirstOrDefault();
                if (component != null)
                {
                    // Only the first net component is marked; any further components keep their
                    // connected state.
                    component.IsConnected = false;
                }

                (netIOForWhichARoutingChannelWillBeDisassociated as INamed)?.UnregisterForLabelChanges();

                netIOsToAssociateWithNewRouting.Add(netIOForWhichARoutingChannelWillBeDisassociated);
            }

            // Drivers already on the routing channel they were paired with are skipped, so an
            // unchanged attachment does not re-register for label changes and is not reported as
            // changed.
            foreach (var pairToAttach in attachments
.Where(pair => pair.Key.RoutingChannel != pair.Value))
            {
                var netIO = pairToAttach.Key;
                netIO.RoutingChannel = pairToAttach.Value;
                var component = netIO.NetComponents.FirstOrDefault();
                if (component != null)
                {
                    component.IsConnected = true;
                }

                (netIO as INamed)?.RegisterForLabelChanges();

                netIOsToAssociateWithNewRouting.Add(netIO);
            }

            // Names and labels are refreshed for every driver of the device, not only the changed
            // ones, because a routing change can alter the names shown for the other channels too.
            foreach (var named in audioChannelDriversProvider.AllChannels.OfType<INamed>())
            {
                named.RefreshName();
                named.RefreshLabel();
            }

            // Changed drivers sharing a NetID are collapsed to the first one, so each device
            // domain is evaluated once however many of its channels changed.
            foreach (var deviceDomain in
                netIOsToAssociateWithNewRouting.Select(channelDriver => channelDriver.NetIO).GroupBy(io => io.NetID)
                    .Select(group => group.First()))
            {
                // The domain changes only when its sub-domains agree; a mix of connected and
                // disconnected leaves the domain's flag as it was. With no sub-domains, All is
                // true, so the domain is marked connected.
                if (deviceDomain.SubDomains.All(subDomain => subDomain.IsConnected))
                {
                    deviceDomain.IsConnected = true;
                }
                else if (deviceDomain.SubDomains.All(subDomain => !subDomain.IsConnected))
                {
                    deviceDomain.IsConnected = false;
                }
            }

            return netIOsToAssociateWithNewRouting;
        }

        /// <summary>
        /// Dissociates all audio channel drivers associated with a device from their associated routing channels.
        /// </summary>
        /// <param name="audioChannelDriversProvider">
        /// Identifies, through its <see cref="IProvidesAudioChannelDrivers.AllChannels" /> property, the device channel
        /// drivers for which routing channel assignments are to be removed.
        /// </param>
        /// <returns>
        /// The set of device channel drivers belonging to the specified device that were attached to the provided routing channels under the
        /// previous set of attachment associations.
        /// </returns>
        public static List<DanteDeviceIO> DetachAllRoutingChannels(this IProvidesAudioChannelDrivers audioChannelDriversProvider)
        {
            PriroraAssert.Assert(audioChannelDriversProvider != null, "audioChannelDriversProvider != null");

            // ToList captures the attached drivers before their routing channels are cleared, so
            // the returned list still holds exactly the drivers that were attached.
            var attachedChannelDrivers = audioChannelDriversProvider.AllChannels.Where(channelDriver => channelDriver.RoutingChannel != null).ToList();
            foreach (var netIO in attachedChannelDrivers)
            {
                netIO.RoutingChannel = null;
            }

            return attachedChannelDrivers;
        }
    }
}
