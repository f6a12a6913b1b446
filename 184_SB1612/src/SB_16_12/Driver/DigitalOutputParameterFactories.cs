/*
 * Supplies the digital-output parameter table to the generic lookup base, pairing each output
 * parameter identifier with the factory type used to build it.
 */
using PRIRORA;
using PRIRORA.IODevice.Control;
using PRIRORA.SB_16_12;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using System;
using System.Collections.Generic;

namespace SB_16_12.Driver
{
	internal sealed class DigitalOutputParameterFactories : ParameterFactoryLookup<DigitalOutputParameterId>
	{
		public DigitalOutputParameterFactories()
		{
		}

		/// <summary>
		/// Six entries, built once when the type is initialized. Apart from the absent ownership
		/// entries, they match the input table key for key and factory for factory.
		/// </summary>
		private	static readonly Dictionary<DigitalOutputParameterId, Type>			parameterFactories = new Dictionary<DigitalOutputParameterId, Type>
		{
			{ DigitalOutputParameterId.Label, typeof(StringParameterFactory) },
			{ DigitalOutputParameterId.DefaultLabel, typeof(StringParameterFactory) },
			{ DigitalOutputParameterId.ResetLabel, typeof(ResetLabelMacroDeviceParameter.Factory) },
			{ DigitalOutputParameterId.Meter, typeof(MeterSlotParameterFactory) },
			{ DigitalOutputParameterId.SignalOverload, typeof(SignalOverloadFlagParameterFactory) },
			{ DigitalOutputParameterId.Mute, typeof(SwitchParameterFactory) }
		};

		protected override Dictionary<DigitalOutputParameterId, Type> ParameterFactories
		{
			get
			{
				// The same static dictionary is returned on every call, so all instances see one
				// table.
				return DigitalOutputParameterFactories.parameterFactories;
			}
		}
	}
}
