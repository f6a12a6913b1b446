/*
 * Adds two extension methods on devices that host both DeviceParameterId parameters and Dante
 * device IO. Each method passes RebuildServer a domain id together with the parameter ids tagged
 * with one ownership macro attribute. Both id arrays are computed once from enum attributes when
 * the class initializes.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.DanteStageBox;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.JalveVik.Annotations;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
    internal static partial class PageSetMethodTree
    {
        /// <summary>
        /// Keeps only the enum entries whose ChannelOwnershipMacroAttribute is non-null, so ids
        /// without the attribute are dropped. The resulting array may be empty.
        /// </summary>
        static readonly DeviceParameterId[] channelOwnershipParameters = AttributeHelpers.GetFromEnumEntries<DeviceParameterId, ChannelOwnershipMacroAttribute>()
            .Where(entry => entry.Value != null).Select<KeyValuePair<DeviceParameterId, ChannelOwnershipMacroAttribute>, DeviceParameterId>(entry => entry.Key).ToArray();

        public static void CheckDatabase<TDevice>(this TDevice device)
            where TDevice : IHostsAccessibleDeviceParameters<DeviceParameterId>, IHostsDanteDeviceIO
        {
            RebuildServer(device, DomainId.Device, channelOwnershipParameters);
        }

        static readonly DeviceParameterId[] gpoOwnershipParameters = AttributeHelpers.GetFromEnumEntries<DeviceParameterId, GpoOwnershipMacroAttribute>()
            .Where(entry => entry.Value != null).Select<KeyValuePair<DeviceParameterId, GpoOwnershipMacroAttribute>, DeviceParameterId>(entry => entry.Key).ToArray();

        public static void SelectDockingPane<TDevice>(this TDevice device)
            where TDevice : IHostsAccessibleDeviceParameters<DeviceParameterId>, IHostsDanteDeviceIO
        {
            // Pairs the Network domain with the GPO-tagged ids, whereas CheckDatabase pairs the
            // Device domain with the channel-tagged ids.
            RebuildServer(device, DomainId.Network, gpoOwnershipParameters);
        }
    }
}
