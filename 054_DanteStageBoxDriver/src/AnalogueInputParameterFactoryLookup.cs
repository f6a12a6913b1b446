using System;
using System.Collections.Generic;
using PRIRORA.DanteStageBox;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace DanteStageBox.Driver
{
	/// <summary>
	/// Maps each analogue input parameter to the factory type that builds it.
	/// </summary>
	internal sealed class AnalogueInputParameterFactoryLookup : ParameterFactoryLookup<AnalogueInputParameterId>
	{
		/// <summary>
		/// Each key can appear only once; a repeated key would throw while the class initialises.
		/// PadSwitch is built by an int factory, not a switch factory. Compensating trim and fixed
		/// gain use their own compensating factory, and both reset macros share one factory, which
		/// needs a gain compensation configuration among its behaviours. Both clip flags latch.
		/// </summary>
		private static readonly Dictionary<AnalogueInputParameterId,Type> parameterFactories = new Dictionary<AnalogueInputParameterId,Type>
		{
			{ AnalogueInputParameterId.Label, typeof(StringParameterFactory) },
			{ AnalogueInputParameterId.VocalistName, typeof(StringParameterFactory) },
			{ AnalogueInputParameterId.ResetLabelMacro, typeof(ResetLabelMacroDeviceParameter.Factory) },
			{ AnalogueInputParameterId.MeterSlot, typeof(MeterSlotParameterFactory) },
			{ AnalogueInputParameterId.SignalOverloadFlag, typeof(SignalOverloadFlagParameterFactory) },
			{ AnalogueInputParameterId.OnSwitch, typeof(SwitchParameterFactory) },
			{ AnalogueInputParameterId.AnalogueInputMode, typeof(AnalogueInputModeDeviceParameter.ParameterFactory) },
			{ AnalogueInputParameterId.FixedGain, typeof(GainParameterFactory) },
			{ AnalogueInputParameterId.TrimGain, typeof(GainParameterFactory) },
			{ AnalogueInputParameterId.SoftMuteSwitch, typeof(SwitchParameterFactory) },
			{ AnalogueInputParameterId.PhantomPower, typeof(SwitchParameterFactory) },
			{ AnalogueInputParameterId.PadSwitch, typeof(IntParameterFactory) },
			{ AnalogueInputParameterId.FadeInSwitch, typeof(SwitchParameterFactory) },
			{ AnalogueInputParameterId.FadeOutSwitch, typeof(SwitchParameterFactory) },
			{ AnalogueInputParameterId.SoloSwitch, typeof(SwitchParameterFactory) },
			{ AnalogueInputParameterId.MetricsInputSwitch, typeof(SwitchParameterFactory) },
			{ AnalogueInputParameterId.FaderPostFrontSwitch, typeof(SwitchWithMomentaryParameterFactory) },
			{ AnalogueInputParameterId.OwnerName, typeof(OwnerNameDeviceParameter.Factory) },
			{ AnalogueInputParameterId.LocalOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
			{ AnalogueInputParameterId.CompensatedTrimGain, typeof(CompensatedGainParameterFactory) },
            { AnalogueInputParameterId.CompensatingTrimGain, typeof(CompensatingTrimGainParameterFactory) },
            { AnalogueInputParameterId.ResetGainCompensationMacro, typeof(ResetGainCompensationDeviceParameterFactory) },
            { AnalogueInputParameterId.CompensatedFixedGain, typeof(CompensatedGainParameterFactory) },
            { AnalogueInputParameterId.CompensatingFixedGain, typeof(CompensatingTrimGainParameterFactory) },
			{ AnalogueInputParameterId.ResetAllGainCompensationMacro, typeof(ResetGainCompensationDeviceParameterFactory) },
            { AnalogueInputParameterId.GroupMeterClipped, typeof(LatchingFlagDeviceParameter.Factory) },
            { AnalogueInputParameterId.MeterClipped, typeof(LatchingFlagDeviceParameter.Factory) },
		};

		/// <summary>
		/// Returns the shared static map, so every lookup instance sees the same entries.
		/// </summary>
		protected override Dictionary<AnalogueInputParameterId,Type> ParameterFactories { get { return parameterFactories; } }
	}
}
