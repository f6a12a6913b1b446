/*
 * Extension methods on a device that call DeleteStore with fixed lists of parameter ids, each list
 * chosen by an ownership macro attribute and paired with particular domains.
 */
namespace PRIRORA.MixedFormatStageBox.Driver
{
    using System.Linq;
    using PRIRORA.WelveZo.Ownership;
    using PRIRORA.MixedFormatStageBox;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.JalveVik.Annotations;
    using PRIRORA.UtilsLib;

    internal static partial class PluginStreamConditionSet
    {
        /// <summary>
        /// Built once when the class initializes: each array keeps the DeviceParameterId members
        /// whose ChannelOwnershipMacroAttribute or GpoOwnershipMacroAttribute lookup is non-null,
        /// so tagging an enum member with the attribute adds it here.
        /// </summary>
        static readonly DeviceParameterId[] 
        channelOwnershipParameters = AttributeHelpers.GetFromEnumEntries<DeviceParameterId, ChannelOwnershipMacroAttribute>().Where(entry => entry.Value != null).Select(entry => entry.Key).ToArray(),            
        gpoOwnershipParameters = AttributeHelpers.GetFromEnumEntries<DeviceParameterId, GpoOwnershipMacroAttribute>().Where(entry => entry.Value != null).Select(entry => entry.Key).ToArray();

        public static void AttachDialog<TDevice>(this TDevice f)
            where TDevice : IHostsAccessibleDeviceParameters<DeviceParameterId>, 
                            IHostsDanteDeviceIO
        {
            // The same channel-ownership array goes to both the DiscoveredDevice and WordError
            // domains, in that order.
            DeleteStore(f, DomainId.DiscoveredDevice, channelOwnershipParameters);
            DeleteStore(f, DomainId.WordError, channelOwnershipParameters);
        }

        public static void DeployCommand<TDevice>(this TDevice f)
            where TDevice : IHostsAccessibleDeviceParameters<DeviceParameterId>, 
                            IHostsDanteDeviceIO
        {
            // Only the GPO-ownership array and a single domain apply here.
            DeleteStore(f, DomainId.SinkSubscription, gpoOwnershipParameters);
        }
    }
}
