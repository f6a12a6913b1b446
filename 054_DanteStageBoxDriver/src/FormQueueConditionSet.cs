/*
 * Holds an extension that ties a device's padding switch to the pad settings of its analogue input
 * channels. It also holds a table of the analogue input parameter ids whose enum entries carry the
 * gain compensation resetter attribute.
 */
using System.Linq;
using PRIRORA.DanteStageBox;
using PRIRORA.DanteStageBox.Annotations;
using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Channel.ParameterVariants;
using PRIRORA.TempestDante.IODevice.Channel.RxChannels;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Control.TerminallyLabeled;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
	internal static class FormQueueConditionSet
	{
		public static void PublishAssistant<T>(this T device)
			where T : IHostsAccessibleDeviceParameters<DeviceParameterId>, IHostsDanteDeviceIO
		{
			// Every pad on every analogue input channel is registered with the one padding-state
			// parameter as a single array, in channel order. The direct cast throws if a pad's
			// parameter is not a bool parameter.
			device.GetDeviceParameter<MultiSwitchStateDeviceParameter>(DeviceParameterId.PaddingState)
				.RegisterSwitchParameters(
					device.DanteDeviceIO.OfType<AudioInputChannel<AnalogueInputParameterId>>()
					 .SelectMany(channel => channel.DeleteStore
												   .OfType<PadX>()
												   .Select(pad => (BoolDeviceParameter<bool>)pad.CheckMethodAndIsModified))
					 .ToArray());
		}

		private static readonly AnalogueInputParameterId[] gainCompensationResetterParameterIds = AttributeHelpers
			.GetFromEnumEntries<AnalogueInputParameterId, GainCompensationResetterAttribute>()
			.Where(entry => entry.Value != null)
			.Select(entry => entry.Key).ToArray();
	}
}
