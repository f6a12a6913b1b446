/*
 * Attaches ownership control to a device one domain at a time. DeployControl handles channel
 * ownership and PublishGroup handles GPO ownership, and each passes the domain id and that
 * domain's macro parameter ids to AttachConnection.
 */
using System.Linq;
using PRIRORA.DanteStageBox;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.JalveVik.Annotations;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
    static partial class ProcessTreeGroupAttribute
    {
        /// <summary>
        /// Collected once at type initialization. Of all DeviceParameterId entries read with their
        /// attribute, only those whose attribute value is non-null are kept, giving the ids passed
        /// for the channel domain.
        /// </summary>
        static readonly DeviceParameterId[] channelOwnershipMacroIds
            = AttributeHelpers.GetFromEnumEntries<DeviceParameterId, ChannelOwnershipMacroAttribute>()
                .Where(entry => entry.Value != null)
                .Select(entry => entry.Key)
                .ToArray();

        static readonly DeviceParameterId[] gpoOwnershipMacroIds
           = AttributeHelpers.GetFromEnumEntries<DeviceParameterId, GpoOwnershipMacroAttribute>()
               .Where(entry => entry.Value != null)
               .Select(entry => entry.Key)
               .ToArray();

        public static void DeployControl<TDevice>(this TDevice device) where TDevice : IHostsAccessibleDeviceParameters<DeviceParameterId>, IHostsDanteDeviceIO
        {
            AttachConnection(device, DomainId.Channels, channelOwnershipMacroIds);
        }

        public static void PublishGroup<TDevice>(this TDevice device) where TDevice : IHostsAccessibleDeviceParameters<DeviceParameterId>, IHostsDanteDeviceIO
        {
            AttachConnection(device, DomainId.Gpos, gpoOwnershipMacroIds);
        }
    }
}
