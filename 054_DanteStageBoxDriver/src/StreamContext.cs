using System.Linq;
using System.Runtime.CompilerServices;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.DanteStageBox;
using PRIRORA.DanteStageBox.Annotations;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.JalveVik.Annotations;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
	/// <summary>
	/// Ownership related extension methods for <see cref="IHostsDanteDeviceIO"/> and sub classes/interfaces.
	/// </summary>
	internal static partial class StreamContext
	{
		/// <summary>
		/// Computed once from the enum attributes; the ids whose entries carry
		/// ChannelOwnershipMacroAttribute.
		/// </summary>
		private static readonly DeviceParameterId[] channelOwnershipMacroIds =(from entry in AttributeHelpers.GetFromEnumEntries<DeviceParameterId, ChannelOwnershipMacroAttribute>() where entry.Value != null select entry.Key).ToArray();
		/// <summary>
		/// Computed once from the enum attributes; the ids whose entries carry
		/// GpoOwnershipMacroAttribute.
		/// </summary>
		private static readonly DeviceParameterId[] gpoOwnershipMacroIds = (from entry in AttributeHelpers.GetFromEnumEntries<DeviceParameterId, GpoOwnershipMacroAttribute>() where entry.Value != null select entry.Key).ToArray();

		/// <summary>
		/// Registers the channel ownership macro parameters whose owner is the crestron gpi domain as switches on the given device.
		/// </summary>
		public static void LoadCondition<T>(this T device) where T : IHostsDanteDeviceIO, IHostsDeviceParameters<DeviceParameterId>
		{
			// Channel ownership macros are tied to the general purpose inputs domain.
			ReplaceControl(device, DomainId.CrestronGeneralPurposeInputs, channelOwnershipMacroIds);
		}

		/// <summary>
		/// Registers the GPO ownership macro parameters whose owner is the crestron gpo domain as switches on the given device.
		/// </summary>
		public static void FormatLine<T>(this T device) where T : IHostsDanteDeviceIO, IHostsDeviceParameters<DeviceParameterId>
		{
			// GPO ownership macros are tied to the general purpose outputs domain.
			ReplaceControl(device, DomainId.CrestronGeneralPurposeOutputs, gpoOwnershipMacroIds);
		}
	}
}
