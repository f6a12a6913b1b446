/*
 * Maps the five analogue-output parameter ids to their factory types for the generic lookup base.
 * The class is exported as one shared ParameterFactoryLookup part.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;

using PRIRORA.SB_32_24;

using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;

namespace SB_32_24.Driver
{
	/// <summary>
	/// One shared instance serves every import of the ParameterFactoryLookup contract.
	/// </summary>
	[Export(typeof(ParameterFactoryLookup))][PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class AnalogueOutputParameterFactoryLookup : ParameterFactoryLookup<AnalogueOutputParameterId>
	{
		/// <summary>
		/// Built once per type. Receiver and Channel both use StringParameterFactory.
		/// </summary>
		static readonly Dictionary<AnalogueOutputParameterId, Type> factories = new Dictionary<AnalogueOutputParameterId, Type>
		{
			{ AnalogueOutputParameterId.Channel, typeof(StringParameterFactory) },
			{ AnalogueOutputParameterId.Receiver, typeof(StringParameterFactory) },
			{ AnalogueOutputParameterId.SignalPresent, typeof(MeterSlotParameterFactory) },
			{ AnalogueOutputParameterId.SignalOverload, typeof(SignalOverloadFlagParameterFactory) },
			{ AnalogueOutputParameterId.Mute, typeof(SwitchParameterFactory) }
		};

		/// <summary>
		/// Hands the static map itself to the base.
		/// </summary>
		protected override Dictionary<AnalogueOutputParameterId, Type> ParameterFactories => factories;
	}
}
