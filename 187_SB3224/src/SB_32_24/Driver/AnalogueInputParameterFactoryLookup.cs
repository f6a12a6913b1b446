/*
 * Maps each analogue-input parameter id to the factory type that builds that parameter, and hands
 * the map to the generic ParameterFactoryLookup base through ParameterFactories. The class is
 * exported for composition as one shared ParameterFactoryLookup part, beside the lookups for the
 * other parameter id types.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;

using PRIRORA.SB_32_24;

using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.SB_32_24.Driver.Construction;

namespace SB_32_24.Driver
{
	/// <summary>
	/// Exported under the non-generic ParameterFactoryLookup contract with the Shared policy, so
	/// the composition container creates one instance and gives it to every import of that
	/// contract.
	/// </summary>
	[Export(typeof(ParameterFactoryLookup))][PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class AnalogueInputParameterFactoryLookup : ParameterFactoryLookup<AnalogueInputParameterId>
	{
		/// <summary>
		/// Static and readonly, so the map is built once when the type initialises. The collection
		/// initializer calls Add for each pair, so a repeated key throws during type
		/// initialisation. One factory type can serve many ids: Trim and Level both use
		/// GainParameterFactory, and MuteActive and MuteState both use
		/// LatchingFlagDeviceParameter.Factory.
		/// </summary>
		static readonly Dictionary<AnalogueInputParameterId, Type> factories = new Dictionary<AnalogueInputParameterId, Type>
		{
			{ AnalogueInputParameterId.Channel, typeof(StringParameterFactory) },
			{ AnalogueInputParameterId.Receiver, typeof(StringParameterFactory) },
			{ AnalogueInputParameterId.SignalPresent, typeof(MeterSlotParameterFactory) },
			{ AnalogueInputParameterId.SignalOverload, typeof(SignalOverloadFlagParameterFactory) },
			{ AnalogueInputParameterId.Mute, typeof(SwitchParameterFactory) },
			{ AnalogueInputParameterId.Mode, typeof(AnalogueInputModeDeviceParameter.ParameterFactory) },
			{ AnalogueInputParameterId.Trim, typeof(GainParameterFactory) },
			{ AnalogueInputParameterId.Level, typeof(GainParameterFactory) },
			{ AnalogueInputParameterId.Mix, typeof(SwitchParameterFactory) },
			{ AnalogueInputParameterId.Route, typeof(SwitchParameterFactory) },
			{ AnalogueInputParameterId.Delay, typeof(IntParameterFactory) },
			{ AnalogueInputParameterId.Phase, typeof(SwitchParameterFactory) },
			{ AnalogueInputParameterId.OwnerName, typeof(OwnerNameDeviceParameter.Factory) },
			{ AnalogueInputParameterId.OwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
			{ AnalogueInputParameterId.CompensatedLevel, typeof(CompensatedGainParameterFactory) },
			{ AnalogueInputParameterId.CompensatingTrim, typeof(CompensatingTrimGainParameterFactory) },
			{ AnalogueInputParameterId.ResetCompensation, typeof(ResetGainCompensationDeviceParameterFactory) },
			{ AnalogueInputParameterId.MaxCompensatedLevel, typeof(CompensatedGainParameterFactory) },
			{ AnalogueInputParameterId.MaxCompensatingTrim, typeof(CompensatingTrimGainParameterFactory) },
			{ AnalogueInputParameterId.ResetMaxCompensation, typeof(ResetGainCompensationDeviceParameterFactory) },
			{ AnalogueInputParameterId.MuteActive, typeof(LatchingFlagDeviceParameter.Factory) },
			{ AnalogueInputParameterId.MuteState, typeof(LatchingFlagDeviceParameter.Factory) }
		};

		/// <summary>
		/// Returns the shared static dictionary itself, so a change made through this property
		/// would reach every instance.
		/// </summary>
		protected override Dictionary<AnalogueInputParameterId, Type> ParameterFactories => factories;
	}
}
