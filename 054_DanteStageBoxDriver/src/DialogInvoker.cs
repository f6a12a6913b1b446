/*
 * Wires a device's gain-reset multi-switch to the gain parameters of its analogue input channels.
 * The list of resettable parameter ids is built once from enum attributes. The extension method
 * then collects the matching parameters from each channel and registers them together.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.DanteStageBox;
using PRIRORA.DanteStageBox.Annotations;
using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.JalveVik.Annotations;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
	internal static class DialogInvoker
	{
		/// <summary>
		/// Keeps only the enum entries that carry a GainCompensationResetterAttribute, computed
		/// once when the class is first used.
		/// </summary>
		private static readonly AnalogueInputParameterId[] resettableGainParameterIds =(from entry in AttributeHelpers.GetFromEnumEntries<AnalogueInputParameterId, GainCompensationResetterAttribute>() where entry.Value != null select entry.Key).ToArray();

		/// <summary>
		/// Registers gain parameter that can be 'reset' as switch parameters.
		/// </summary>
		public static void DisconnectNetwork<T>(this T device) where T : IHostsDanteDeviceIO, IHostsDeviceParameters<DeviceParameterId>
		{
			// Parameters are gathered channel by channel: with two channels and three ids, six
			// parameters are registered, the first channel's three first.
			device.GetDeviceParameter<MultiSwitchStateDeviceParameter>(DeviceParameterId.SawtoothGainResetState).RegisterSwitchParameters(device.DanteDeviceIO.OfType<AudioChannel<AnalogueInputParameterId>>().SelectMany(channel => resettableGainParameterIds.Select(channel.GetDeviceParameter<BoolDeviceParameter<bool>>)).ToArray());
		}
	}
}
