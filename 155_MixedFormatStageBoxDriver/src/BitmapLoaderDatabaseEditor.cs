/*
 * Collects, once, the device parameter ids tagged with channel-ownership or GPO-ownership
 * attributes, and exposes two extension methods that pass those ids to EnableQueue: channel ids
 * for the root and local domains, GPO ids for the GPO domain.
 */
using System.Linq;

using PRIRORA.WelveZo.Ownership;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.JalveVik.Annotations;
using PRIRORA.UtilsLib;

namespace PRIRORA.MixedFormatStageBox.Driver
{   
    internal static partial class BitmapLoaderDatabaseEditor
    {
        /// <summary>
        /// Keeps only enum entries whose ChannelOwnershipMacroAttribute lookup is non-null, so
        /// untagged parameters are left out; the array is built once at type initialization.
        /// </summary>
        private static readonly DeviceParameterId[] channelOwnershipParameterIds =
            AttributeHelpers.GetFromEnumEntries<DeviceParameterId, ChannelOwnershipMacroAttribute>().Where(f => f.Value != null).Select(f => f.Key).ToArray();
        
        private static readonly DeviceParameterId[] gpoOwnershipParameterIds =
            AttributeHelpers.GetFromEnumEntries<DeviceParameterId, GpoOwnershipMacroAttribute>().Where(f => f.Value != null).Select(f => f.Key).ToArray();

        public static void InsertXmlFile<TDevice>(this TDevice device)
            where TDevice : IHostsAccessibleDeviceParameters<DeviceParameterId>, IHostsDanteDeviceIO
        {
            // Root is handled before local, and both calls share the same static id array.
            EnableQueue(device, DomainId.RootDomain, channelOwnershipParameterIds);
            EnableQueue(device, DomainId.LocalDomain, channelOwnershipParameterIds);
        }

        public static void BatchBuildMemory<TDevice>(this TDevice device)
            where TDevice : IHostsAccessibleDeviceParameters<DeviceParameterId>, IHostsDanteDeviceIO
        {
            // Only GPO-tagged ids go to the GPO domain; channel ids are not included here.
            EnableQueue(device, DomainId.GpoDomain, gpoOwnershipParameterIds);
        }
    }
}
