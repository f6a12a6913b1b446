/*
 * Gathers, once when the type loads, the DeviceParameterId entries that carry a channel-ownership
 * or a GPO-ownership macro attribute. It then exposes two extension methods for hosts that offer
 * both accessible parameters and Dante device IO. UncheckStream passes the channel list for the
 * monitor domain and then the virtual soundcard domain; LoadMenu passes the GPO list for the GPO
 * domain.
 */
using System.Linq;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.JalveVik.Annotations;
using PRIRORA.UtilsLib;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal static partial class BitmapResolverEditorSerializer
    {
        /// <summary>
        /// Keeps only the enum entries whose attribute lookup is non-null; every call shares this
        /// array.
        /// </summary>
        private static readonly DeviceParameterId[] channelOwnershipParameters =
            (from channelOwnershipPair in AttributeHelpers.GetFromEnumEntries<
                    DeviceParameterId,
                    ChannelOwnershipMacroAttribute>()
                where channelOwnershipPair.Value != null
                select channelOwnershipPair.Key).ToArray();

        private static readonly DeviceParameterId[] gpoOwnershipParameters =
            (from gpoOwnershipPair in AttributeHelpers.GetFromEnumEntries<DeviceParameterId,
                    GpoOwnershipMacroAttribute>()
                where gpoOwnershipPair.Value != null
                select gpoOwnershipPair.Key).ToArray();

        public static void UncheckStream<T>(this T f)
            where T : IHostsAccessibleDeviceParameters<DeviceParameterId>, IHostsDanteDeviceIO
        {
            PublishSelection(f, DomainId.MONITOR_CHANNELS, channelOwnershipParameters);
            PublishSelection(f, DomainId.VIRTUAL_SOUNDCARD_CHANNELS, channelOwnershipParameters);
        }

        public static void LoadMenu<T>(this T f)
            where T : IHostsAccessibleDeviceParameters<DeviceParameterId>, IHostsDanteDeviceIO
        {
            PublishSelection(f, DomainId.GPO, gpoOwnershipParameters);
        }
    }
}
