/*
 * Collects the device parameter IDs whose enum entries carry a channel-ownership or GPO-ownership
 * macro attribute, and offers two extension methods that pass those sets to RebuildServer: the
 * channel set for the Primary and then the Secondary domain, and the GPO set for the Digital
 * domain.
 */
using System.Linq;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.JalveVik.Annotations;
using PRIRORA.UtilsLib;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal static partial class RegistryConverterMethodTree
    {
        /// <summary>
        /// Computed once when the type initializes; entries whose attribute lookup yields null are
        /// dropped, so only attributed enum values remain.
        /// </summary>
        private static readonly DeviceParameterId[] channelOwnershipParameters = AttributeHelpers.GetFromEnumEntries<DeviceParameterId, ChannelOwnershipMacroAttribute>().Where(entry => entry.Value != null).Select(entry => entry.Key).ToArray();
        private static readonly DeviceParameterId[] gpoOwnershipParameters    = AttributeHelpers.GetFromEnumEntries<DeviceParameterId, GpoOwnershipMacroAttribute>().Where(entry => entry.Value != null).Select(entry => entry.Key).ToArray();

        public static void CheckDatabase<T>(this
		T f)
			where
				T : IHostsAccessibleDeviceParameters<DeviceParameterId>, IHostsDanteDeviceIO
		{
			RebuildServer(f, DomainId.Primary, channelOwnershipParameters);
			RebuildServer(f, DomainId.Secondary, channelOwnershipParameters);
		}

		public static void SelectDockingPane<T>(this T f)
			where T : IHostsAccessibleDeviceParameters<DeviceParameterId>, IHostsDanteDeviceIO
		{
			RebuildServer(f, DomainId.Digital, gpoOwnershipParameters);
		}
    }
}
