/*
 * Builds an abstract device driver whose id is the converted Dante device id with a fixed suffix
 * appended, and exposes its operating-level and auto-pad parameters by id. During IO registration
 * it passes the audio inputs to ViewDesignerConditionSet.HideEmulator. It then registers every
 * audio input's switch parameters with one logical-OR enable parameter.
 */
using PRIRORA.DanteStageBox;
using System.Linq;

namespace PRIRORA.DanteStageBox.Driver
{
	internal abstract class StubScopeConditionSet : ServerQueueConditionSet<CompensatedDeviceParameterId>, PRIRORA.DanteStageBox.Driver.IProvidesAnalogueGainConditioning
	{
		/// <summary>
		/// Suffix appended to every driver id built here, so ids from QuoteAndPublishAssistant end
		/// in ".Comp".
		/// </summary>
		internal const string userDataEnabled = ".Comp";

		protected StubScopeConditionSet(PRIRORA.DanteStageBox.Driver.Construction.DeviceDriverConstructionArgs constructionArgs, PRIRORA.TempestDante.DanteChannelRanges channelRanges)
			: base(constructionArgs, channelRanges)
		{
		}

		internal static string QuoteAndPublishAssistant(SolteRen.DeviceId danteDeviceId)
		{
			// The result is the converted driver id followed directly by the suffix, with no
			// separator added.
			return PRIRORA.TempestDante.IODevice.DanteDeviceDriver.ConvertDanteDeviceIdToDriverId(danteDeviceId) + userDataEnabled;
		}

		protected override string BuildDeviceId(SolteRen.DeviceId danteDeviceId)
		{
			return QuoteAndPublishAssistant(danteDeviceId);
		}

		public PRIRORA.TempestDante.IODevice.Control.IntDeviceParameter OperatingLevel
		{
			get { return GetDeviceParameter<PRIRORA.TempestDante.IODevice.Control.IntDeviceParameter>(CompensatedDeviceParameterId.CompOperatingLevel); }
		}

		public PRIRORA.TempestDante.IODevice.Control.SwitchDeviceParameter AutoPadEnable
		{
			get { return GetDeviceParameter<PRIRORA.TempestDante.IODevice.Control.SwitchDeviceParameter>(CompensatedDeviceParameterId.CompAutoPadEnable); }
		}

		protected override void BuildAndRegisterIO(PRIRORA.SolraLor.Domains.Host netHost)
		{
			// Base registration runs first, and the audio collection is read only after it.
			base.BuildAndRegisterIO(netHost);
			PRIRORA.IODevice.DeviceIOCollection audioDeviceIO = GetDeviceIOCollection(PRIRORA.TempestDante.IODevice.SubHostId.Audio);
			ViewDesignerConditionSet.HideEmulator(audioDeviceIO.Inputs.Cast<AssemblyProviderConditionSet>(), this);
			ReduceLineAndPublishAssistant(audioDeviceIO);
		}

		public void ReduceLineAndPublishAssistant(PRIRORA.IODevice.DeviceIOCollection deviceIO)
		{
			// Cast throws if any audio input is not a ControlStackConditionSet; each input's
			// switch parameters are flattened into one array.
			var list = deviceIO.Inputs
									.Cast<ControlStackConditionSet>()
									.SelectMany(input => input.AddGroupAndPublishAssistant)
									.ToArray();
			GetDeviceParameter<PRIRORA.TempestDante.IODevice.Control.LogicalOrDeviceParameter>(CompensatedDeviceParameterId.CompOperatingLevelIntegrationEnable)
				.RegisterSwitchParameters(list);
		}

		protected override PRIRORA.TempestDante.IODevice.Construction.AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
		{
			// Supplies the builder the base class uses for audio IO, created over this driver's
			// channel ranges.
			return new DatabaseEventArgsConditionSet(DanteChannelRanges);
		}
	}
}
