/*
 * Collects the device parameter ids whose enum entries carry the channel-ownership macro
 * attribute, and separately those carrying the GPO-ownership attribute. Two extension methods each
 * pass one of these lists, with its ownership domain, to LoadActivity.
 */
using System.Linq;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.UtilsLib;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal static partial class DialogSetActivityService
    {
        /// <summary>
        /// An entry is kept only when the attribute is present, shown by a non-null value. The
        /// array is built once in static initialization and stays fixed afterwards.
        /// </summary>
        private static readonly DeviceParameterId[] channelOwnershipParameterIds = AttributeHelpers
            .GetFromEnumEntries<DeviceParameterId, PRIRORA.TempestDante.JalveVik.Annotations.ChannelOwnershipMacroAttribute>()
            .Where(c => c.Value != null)
            .Select(c => c.Key).ToArray();

        private static readonly DeviceParameterId[] gpoOwnershipParameterIds = AttributeHelpers
            .GetFromEnumEntries<DeviceParameterId, PRIRORA.TempestDante.JalveVik.Annotations.GpoOwnershipMacroAttribute>()
            .Where(c => c.Value != null)
            .Select(c => c.Key).ToArray();

        /// <summary>
        /// Both methods require the target to host accessible device parameters and Dante device
        /// IO. This one uses the ChannelOwnership domain, and CloseStub uses GpoOwnership.
        /// </summary>
        public static void IncreaseAction<T>(this T d) where T : IHostsAccessibleDeviceParameters<DeviceParameterId>, IHostsDanteDeviceIO
        {
            LoadActivity(d, DomainId.ChannelOwnership, channelOwnershipParameterIds);
        }

        public static void CloseStub<T>(this T d) where T : IHostsAccessibleDeviceParameters<DeviceParameterId>, IHostsDanteDeviceIO
        {
            LoadActivity(d, DomainId.GpoOwnership, gpoOwnershipParameterIds);
        }
    }
}
