/*
 * Collects the DeviceParameterId values tagged with a channel-ownership or GPO-ownership macro
 * attribute, once, into two static arrays. Extension methods then pass a domain and one of these
 * lists to ConnectToolbox. SortStore uses the channel list for both the Dante and Rensavia67
 * domains, and DisconnectEditor uses the GPO list for Ravenna.
 */
using System.Linq;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.JalveVik.Annotations;
using PRIRORA.UtilsLib;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal static partial class CommandManagerDirectoryManager
    {
        /// <summary>
        /// Enum entries whose attribute lookup returns null are dropped, so only tagged members
        /// remain. Both arrays are built once, at type initialization.
        /// </summary>
        private static readonly DeviceParameterId[] channelOwnershipParameterIds = AttributeHelpers.GetFromEnumEntries<DeviceParameterId, ChannelOwnershipMacroAttribute>().Where(e => e.Value != null).Select(e => e.Key).ToArray();
        private static readonly DeviceParameterId[] gpoOwnershipParameterIds = AttributeHelpers.GetFromEnumEntries<DeviceParameterId, GpoOwnershipMacroAttribute>().Where(e => e.Value != null).Select(e => e.Key).ToArray();

        /// <summary>
        /// Dante and RENSAVIA67 share the same channel ownership parameter list.
        /// </summary>
        public static void SortStore<T>(this T f) where T : IHostsAccessibleDeviceParameters<DeviceParameterId>, IHostsDanteDeviceIO
        {
            ConnectToolbox(f, DomainId.Dante, channelOwnershipParameterIds);
            ConnectToolbox(f, DomainId.Rensavia67, channelOwnershipParameterIds);
        }

        /// <summary>
        /// Ravenna gets the GPO parameter list rather than the channel list.
        /// </summary>
        public static void DisconnectEditor<T>(this T f) where T : IHostsAccessibleDeviceParameters<DeviceParameterId>, IHostsDanteDeviceIO { ConnectToolbox(f, DomainId.Ravenna, gpoOwnershipParameterIds); }
    }
}
