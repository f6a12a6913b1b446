/*
 * Adds two extension methods that each publish a selection on a device for one fixed domain with
 * its own precomputed list of parameter ids. Channel ownership macro ids go to Domain1 and GPO
 * ownership macro ids go to Domain2. Both lists are gathered once from DeviceParameterId entries
 * and reused on every call.
 */
using PRIRORA.WelveZo.Ownership;
using PRIRORA.DanteStageBox;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.JalveVik.Annotations;
using PRIRORA.UtilsLib;
using System.Linq;

namespace PRIRORA.DanteStageBox.Driver
{
    static partial class DockingPaneCollectionEditorSerializer
    {
        /// <summary>
        /// Keeps only the keys whose ChannelOwnershipMacroAttribute value is non-null, computed
        /// once when the type is initialized.
        /// </summary>
        private static readonly DeviceParameterId[] channelOwnershipMacroIds = AttributeHelpers.GetFromEnumEntries<DeviceParameterId, ChannelOwnershipMacroAttribute>()
            .Where(entry => entry.Value != null)
            .Select(entry => entry.Key)
            .ToArray();

        /// <summary>
        /// Same filtering as above, but by GpoOwnershipMacroAttribute.
        /// </summary>
        private static readonly DeviceParameterId[] gpoOwnershipMacroIds = AttributeHelpers.GetFromEnumEntries<DeviceParameterId, GpoOwnershipMacroAttribute>()
            .Where(entry => entry.Value != null)
            .Select(entry => entry.Key)
            .ToArray();

        /// <summary>
        /// The constraint requires the device to host both accessible device parameters and Dante
        /// device IO.
        /// </summary>
        public static void UncheckStream<TDevice>(this TDevice device) where TDevice : IHostsAccessibleDeviceParameters<DeviceParameterId>, IHostsDanteDeviceIO
        {
            PublishSelection(device, DomainId.Domain1, channelOwnershipMacroIds);
        }

        public static void LoadMenu<TDevice>(this TDevice device) where TDevice : IHostsAccessibleDeviceParameters<DeviceParameterId>, IHostsDanteDeviceIO
        {
            PublishSelection(device, DomainId.Domain2, gpoOwnershipMacroIds);
        }
    }
}
