/*
 * Builds two parameter-ID lists from enum attributes once, then lets a device host hand either
 * list, with its domain, to AttachConnection.
 */
using System.Linq;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.JalveVik.Annotations;
using PRIRORA.UtilsLib;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal static partial class PartitionTableGroupAttribute
    {
        /// <summary>
        /// Keeps only DeviceParameterId entries whose ChannelOwnershipMacroAttribute lookup is
        /// non-null; filled once at type initialization.
        /// </summary>
        private static readonly DeviceParameterId[] handlerCount = AttributeHelpers.GetFromEnumEntries<DeviceParameterId, ChannelOwnershipMacroAttribute>().Where(e => e.Value != null).Select(e => e.Key).ToArray();
		/// <summary>
		/// Same filter, for entries with a non-null GpoOwnershipMacroAttribute.
		/// </summary>
		private static readonly DeviceParameterId[] generatorList = AttributeHelpers.GetFromEnumEntries<DeviceParameterId, GpoOwnershipMacroAttribute>().Where(e => e.Value != null).Select(e => e.Key).ToArray();

        /// <summary>
        /// Accepts any host implementing both Dante IO and parameter interfaces; passes the shared
        /// static array.
        /// </summary>
        public static void DeployControl<T>(this T f) where T : IHostsDanteDeviceIO, IHostsAccessibleDeviceParameters<DeviceParameterId>
        {
            // Channel-ownership parameters go under the PRIRORA domain.
            AttachConnection(f, DomainId.PRIRORA, PartitionTableGroupAttribute.handlerCount);
        }

		/// <summary>
		/// Independent of DeployControl; neither calls the other.
		/// </summary>
		public static void PublishGroup<T>(this T f) where T : IHostsDanteDeviceIO, IHostsAccessibleDeviceParameters<DeviceParameterId>
		{
			// GPO parameters go under the OMNIPORT domain, kept apart from the PRIRORA channel list.
			AttachConnection(f, DomainId.OMNIPORT, PartitionTableGroupAttribute.generatorList);
		}
    }
}
