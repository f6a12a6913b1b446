/*
 * Maps compensated analogue-input parameter ids to the factory types that build them, and exports
 * the lookup as one shared ParameterFactoryLookup part. Unlike the plain analogue-input map, this
 * one has no Receiver or Delay entry, and it adds UserLevel and MaxLevel.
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
	/// One instance, created by the composition container, serves every import of this contract.
	/// </summary>
	[Export(typeof(ParameterFactoryLookup))][PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class CompensatedAnalogueInputParameterFactoryLookup : ParameterFactoryLookup<CompensatedAnalogueInputParameterId>
	{
		/// <summary>
		/// Built once at type initialisation, and a repeated key throws there. The pairs mirror
		/// each other: CompensatedLevel and MaxCompensatedLevel both use
		/// CompensatedGainParameterFactory, while UserLevel and MaxLevel use the plain
		/// GainParameterFactory, as Trim and Level do. MuteState uses the latching-flag factory.
		/// </summary>
		static readonly Dictionary<CompensatedAnalogueInputParameterId, Type> factories = new Dictionary<CompensatedAnalogueInputParameterId, Type>
		{
			{ CompensatedAnalogueInputParameterId.Channel, typeof(StringParameterFactory) },
			{ CompensatedAnalogueInputParameterId.SignalPresent, typeof(MeterSlotParameterFactory) },
			{ CompensatedAnalogueInputParameterId.SignalOverload, typeof(SignalOverloadFlagParameterFactory) },
			{ CompensatedAnalogueInputParameterId.Mute, typeof(SwitchParameterFactory) },
			{ CompensatedAnalogueInputParameterId.Mode, typeof(AnalogueInputModeDeviceParameter.ParameterFactory) },
			{ CompensatedAnalogueInputParameterId.Trim, typeof(GainParameterFactory) },
			{ CompensatedAnalogueInputParameterId.Level, typeof(GainParameterFactory) },
			{ CompensatedAnalogueInputParameterId.Mix, typeof(SwitchParameterFactory) },
			{ CompensatedAnalogueInputParameterId.Route, typeof(SwitchParameterFactory) },
			{ CompensatedAnalogueInputParameterId.Phase, typeof(SwitchParameterFactory) },
			{ CompensatedAnalogueInputParameterId.OwnerName, typeof(OwnerNameDeviceParameter.Factory) },
			{ CompensatedAnalogueInputParameterId.OwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
			{ CompensatedAnalogueInputParameterId.CompensatedLevel, typeof(CompensatedGainParameterFactory) },
			{ CompensatedAnalogueInputParameterId.UserLevel, typeof(GainParameterFactory) },
			{ CompensatedAnalogueInputParameterId.MaxCompensatedLevel, typeof(CompensatedGainParameterFactory) },
			{ CompensatedAnalogueInputParameterId.MaxLevel, typeof(GainParameterFactory) },
			{ CompensatedAnalogueInputParameterId.MuteState, typeof(LatchingFlagDeviceParameter.Factory) }
		};

		/// <summary>
		/// Exposes the static map itself to the base lookup.
		/// </summary>
		protected override Dictionary<CompensatedAnalogueInputParameterId, Type> ParameterFactories => factories;
	}
}
