/*
 * Supplies the factory type for each analogue input channel parameter id, through a static
 * id-to-Type dictionary that the overridden property hands out. The table is filled once, when the
 * class is first initialised, and every instance returns that same table. The mic and line entries
 * for gain, compensation point, compensating trim and compensation reset each map to the same
 * factory type.
 */
using System;
using System.Collections.Generic;
using PRIRORA.DanteStageBox;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.DanteStageBox.Driver
{
	/// <summary>
	/// Binds the generic lookup to AnalogueInputParameterId keys and adds no instance state.
	/// Compared with the compensated input lookup, this map also holds PadAmount, Audition, the two
	/// compensation reset macros and an uncompensated clip flag.
	/// </summary>
	internal sealed class AnalogueInputParameterFactoryLookup : ParameterFactoryLookup<AnalogueInputParameterId>
	{
		/// <summary>
		/// Each key can appear only once; a repeated key would throw while the class initialises.
		/// PadAmount is built by an int factory, not a switch factory. Compensating trim and fixed
		/// gain use their own compensating factory, and both reset macros share one factory, which
		/// needs a gain compensation configuration among its behaviours. Both clip flags latch.
		/// </summary>
		private static readonly Dictionary<AnalogueInputParameterId,Type> parameterFactories = new Dictionary<AnalogueInputParameterId,Type>
		{
			{ AnalogueInputParameterId.Name, typeof(StringParameterFactory) },
			{ AnalogueInputParameterId.Label, typeof(StringParameterFactory) },
			{ AnalogueInputParameterId.ResetLabel, typeof(ResetLabelMacroDeviceParameter.Factory) },
			{ AnalogueInputParameterId.Level, typeof(MeterSlotParameterFactory) },
			{ AnalogueInputParameterId.LevelClipFlag, typeof(SignalOverloadFlagParameterFactory) },
			{ AnalogueInputParameterId.Mute, typeof(SwitchParameterFactory) },
			{ AnalogueInputParameterId.Mode, typeof(AnalogueInputModeDeviceParameter.ParameterFactory) },
			{ AnalogueInputParameterId.MicGain, typeof(GainParameterFactory) },
			{ AnalogueInputParameterId.LineGain, typeof(GainParameterFactory) },
			{ AnalogueInputParameterId.PhantomPower, typeof(SwitchParameterFactory) },
			{ AnalogueInputParameterId.Pad, typeof(SwitchParameterFactory) },
			{ AnalogueInputParameterId.PadAmount, typeof(IntParameterFactory) },
			{ AnalogueInputParameterId.AutoPadEnable, typeof(SwitchParameterFactory) },
			{ AnalogueInputParameterId.LimiterIn, typeof(SwitchParameterFactory) },
			{ AnalogueInputParameterId.LimiterActive, typeof(SwitchParameterFactory) },
			{ AnalogueInputParameterId.Attention, typeof(SwitchParameterFactory) },
			{ AnalogueInputParameterId.Audition, typeof(SwitchWithMomentaryParameterFactory) },
			{ AnalogueInputParameterId.OwnerName, typeof(OwnerNameDeviceParameter.Factory) },
			{ AnalogueInputParameterId.LocalOwnership, typeof(LocalOwnershipStateDeviceParameter.Factory) },
			{ AnalogueInputParameterId.MicGainCompensationPoint, typeof(CompensatedGainParameterFactory) },
            { AnalogueInputParameterId.MicGainCompensatingTrim, typeof(CompensatingTrimGainParameterFactory) },
            { AnalogueInputParameterId.ResetMicGainCompensation, typeof(ResetGainCompensationDeviceParameterFactory) },
            { AnalogueInputParameterId.LineGainCompensationPoint, typeof(CompensatedGainParameterFactory) },
            { AnalogueInputParameterId.LineGainCompensatingTrim, typeof(CompensatingTrimGainParameterFactory) },
			{ AnalogueInputParameterId.ResetLineGainCompensation, typeof(ResetGainCompensationDeviceParameterFactory) },
            { AnalogueInputParameterId.UncompensatedSignalClipFlag, typeof(LatchingFlagDeviceParameter.Factory) },
            { AnalogueInputParameterId.CompensatedSignalClipFlag, typeof(LatchingFlagDeviceParameter.Factory) },
		};

		/// <summary>
		/// Returns the static dictionary itself rather than a copy, so all instances share one
		/// table and any edit made through this property would be seen by every one of them.
		/// </summary>
		protected override Dictionary<AnalogueInputParameterId,Type> ParameterFactories { get { return parameterFactories; } }
	}
}
