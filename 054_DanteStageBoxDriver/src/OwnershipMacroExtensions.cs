using System.Linq;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.DanteStageBox;
using PRIRORA.TempestDante.JalveVik.Annotations;
using PRIRORA.UtilsLib;

namespace DanteStageBox.Driver
{
    internal static partial class OwnershipMacroExtensions
	{
		/// <summary>
		/// The device parameters marked with a <see cref="ChannelOwnershipMacroAttribute"/>, generated from attributes.
		/// </summary>
		private static readonly DeviceParameterId[] channelOwnershipMacroParameters =
			AttributeHelpers.GetFromEnumEntries<DeviceParameterId,ChannelOwnershipMacroAttribute>()
				.Where(entry => entry.Value != null)
				.Select(entry => entry.Key)
				.ToArray();

		/// <summary>
		/// The device parameters marked with a <see cref="GpoOwnershipMacroAttribute"/>, generated from attributes.
		/// </summary>
		private static readonly DeviceParameterId[] gpoOwnershipMacroParameters =
			AttributeHelpers.GetFromEnumEntries<DeviceParameterId,GpoOwnershipMacroAttribute>()
				.Where(entry => entry.Value != null)
				.Select(entry => entry.Key)
				.ToArray();

		/// <summary>
		/// Links every device parameter marked as a channel ownership macro to the primary domain,
		/// so those macros act on channel ownership.
		/// </summary>
		public static void ConnectChannelOwnershipMacros<T>(this T device) where T : PRIRORA.TempestDante.IODevice.IHostsAccessibleDeviceParameters<DeviceParameterId>, PRIRORA.TempestDante.IODevice.IHostsDanteDeviceIO
		{
			// The parameter list is built once, when the class is first used, from the attributes
			// on DeviceParameterId, so marking a new enum entry is all it takes to include it
			// here.
			ConnectToolbox( device, DomainId.Primary, channelOwnershipMacroParameters );
		}

		/// <summary>
		/// Links every device parameter marked as a GPO ownership macro to the secondary domain,
		/// which is kept apart from the primary domain used for channels.
		/// </summary>
		public static void ConnectGpoOwnershipMacros<T>(this T device) where T : PRIRORA.TempestDante.IODevice.IHostsAccessibleDeviceParameters<DeviceParameterId>, PRIRORA.TempestDante.IODevice.IHostsDanteDeviceIO
		{
			ConnectToolbox( device, DomainId.Secondary, gpoOwnershipMacroParameters );
		}
	}
}
