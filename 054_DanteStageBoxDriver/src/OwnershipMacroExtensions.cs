using System.Linq;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.DanteStageBox;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.JalveVik.Annotations;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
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
		/// Links every device parameter marked as a channel ownership macro to the analogue input channel domain,
		/// so those macros act on channel ownership.
		/// </summary>
		public static void ConnectChannelOwnershipMacros<T>(this T device) where T : PRIRORA.TempestDante.IODevice.IHostsAccessibleDeviceParameters<DeviceParameterId>, PRIRORA.TempestDante.IODevice.IHostsDanteDeviceIO
		{
			// The parameter list is built once, when the class is first used, from the attributes
			// on DeviceParameterId, so marking a new enum entry is all it takes to include it
			// here.
			ConnectToolbox( device, DomainId.AnalogueInputChannel, channelOwnershipMacroParameters );
		}

		/// <summary>
		/// Links every device parameter marked as a GPO ownership macro to the GPO domain,
		/// which is kept apart from the channel domain.
		/// </summary>
		public static void ConnectGpoOwnershipMacros<T>(this T device) where T : PRIRORA.TempestDante.IODevice.IHostsAccessibleDeviceParameters<DeviceParameterId>, PRIRORA.TempestDante.IODevice.IHostsDanteDeviceIO
		{
			ConnectToolbox( device, DomainId.Gpo, gpoOwnershipMacroParameters );
		}

		/// <summary>
		/// Registers the ownership contexts of the device's IOs in the domain with each of the
		/// device's macro parameters of the given ids, which no file held (written from its callers
		/// above, on <see cref="OwnershipHelpers.ConfigureOwnership"/>).
		/// </summary>
		private static void ConnectToolbox<T>( T device, DomainId domainId, DeviceParameterId[] macroParameterIds ) where T : PRIRORA.TempestDante.IODevice.IHostsAccessibleDeviceParameters<DeviceParameterId>, PRIRORA.TempestDante.IODevice.IHostsDanteDeviceIO
		{
			var macros = macroParameterIds
				.Select( id => device.GetDeviceParameter<OwnershipMacroDeviceParameter>( id ) )
				.WhereNotNull()
				.ToArray();
			device.ConfigureOwnership( macros, domainId );
		}
	}
}
