/*
 * Builds the two fixed sets of ownership parameter ids and pairs each set with a domain for
 * LoadActivity. IncreaseAction passes the channel ownership ids with DomainId.Device. CloseStub
 * passes the GPO ownership ids with DomainId.Group.
 */
using System.Linq;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.DanteStageBox;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.JalveVik.Annotations;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
	internal static partial class ConfigInfo
	{
		/// <summary>
		/// Keeps only the DeviceParameterId entries whose ChannelOwnershipMacroAttribute lookup is
		/// non-null. It is computed once, when the type is initialized, and shared by every call.
		/// </summary>
		private static readonly DeviceParameterId[] channelOwnershipParameterIds = (from k in AttributeHelpers.GetFromEnumEntries<DeviceParameterId, ChannelOwnershipMacroAttribute>()
																  where k.Value != null
																  select k.Key)
																  .ToArray();
		/// <summary>
		/// Same filter as the channel set, but keyed on GpoOwnershipMacroAttribute, so an id lands
		/// here only if it carries that attribute.
		/// </summary>
		private static readonly DeviceParameterId[] gpoOwnershipParameterIds = (from k in AttributeHelpers.GetFromEnumEntries<DeviceParameterId, GpoOwnershipMacroAttribute>()
																		 where k.Value != null
																		 select k.Key)
																		 .ToArray();
		/// <summary>
		/// The TDevice constraint needs both parameter access and Dante IO on one object, since
		/// LoadActivity receives the device together with the ids.
		/// </summary>
		public static void IncreaseAction<TDevice>(this TDevice device) where TDevice : IHostsAccessibleDeviceParameters<DeviceParameterId>, IHostsDanteDeviceIO
		{
			LoadActivity(device, DomainId.Device, channelOwnershipParameterIds);
		}

		/// <summary>
		/// Uses the Group domain with the GPO ids. Swapping either argument with IncreaseAction's
		/// would pair a domain with the wrong id set.
		/// </summary>
		public static void CloseStub<TDevice>(this TDevice device) where TDevice : IHostsAccessibleDeviceParameters<DeviceParameterId>, IHostsDanteDeviceIO
		{
			LoadActivity(device, DomainId.Group, gpoOwnershipParameterIds);
		}
	}
}
