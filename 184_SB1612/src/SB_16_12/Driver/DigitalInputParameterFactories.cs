/*
 * Maps each digital-input parameter identifier to the factory type that builds it, and hands the
 * map to the generic lookup base through the overridden property. The table is static, so every
 * instance shares one mapping and the empty constructor needs no setup.
 */
using PRIRORA;
using PRIRORA.IODevice.Control;
using PRIRORA.SB_16_12;
using PRIRORA.TempestDante.IODevice.Construction;
using System;
using System.Collections.Generic;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace SB_16_12.Driver
{
	internal sealed class DigitalInputParameterFactories : ParameterFactoryLookup<DigitalInputParameterId>
	{
		public DigitalInputParameterFactories()
		{
		}

		/// <summary>
		/// Label and DefaultLabel share the string factory. The owner-name and local-ownership
		/// entries appear in this input table but not in the output table.
		/// </summary>
		private	static readonly Dictionary<DigitalInputParameterId, Type>	parameterFactories = new Dictionary<DigitalInputParameterId, Type>
		{
			{ DigitalInputParameterId.Label, typeof(StringParameterFactory) },
			{ DigitalInputParameterId.DefaultLabel, typeof(StringParameterFactory) },
			{ DigitalInputParameterId.ResetLabel, typeof(ResetLabelMacroDeviceParameter.Factory) },
			{ DigitalInputParameterId.Meter, typeof(MeterSlotParameterFactory) },
			{ DigitalInputParameterId.SignalOverload, typeof(SignalOverloadFlagParameterFactory) },
			{ DigitalInputParameterId.Mute, typeof(SwitchParameterFactory) },
			{ DigitalInputParameterId.OwnerName, typeof(OwnerNameDeviceParameter.Factory) },
			{ DigitalInputParameterId.LocalOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) }
		};

		protected override Dictionary<DigitalInputParameterId, Type> ParameterFactories
		{
			get
			{
				// Returns the shared static dictionary itself, not a copy, so a change made
				// through this property would reach every instance.
				return DigitalInputParameterFactories.parameterFactories;
			}
		}
	}
}
