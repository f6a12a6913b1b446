/*
 * Holds two factory tables for the digital channels, one for inputs and one for outputs, which the
 * shared lookup base reads through ParameterFactories. Both share the label, metering and overload
 * entries; inputs add sample-rate conversion and ownership, while outputs add a mute switch and no
 * ownership.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SB_32_24 ;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.SB_32_24.Driver
{
	internal sealed class DigitalInputParameterLookup : ParameterFactoryLookup< DigitalInputParameterId>
	{
		public DigitalInputParameterLookup()
		{
		}
		
		/// <summary>
		/// Inputs carry OwnerName and LocalOwnershipState with the ownership factories and
		/// SampleRateConversion as a plain switch; the static table is built once, and a repeated
		/// id would throw while the type initializes.
		/// </summary>
		private static readonly Dictionary< DigitalInputParameterId, Type> parameterFactories = new Dictionary<DigitalInputParameterId, Type>
		{
			{ DigitalInputParameterId.Label, typeof(StringParameterFactory) },
			{ DigitalInputParameterId.DefaultLabel, typeof(StringParameterFactory) },
			{ DigitalInputParameterId.ResetLabel, typeof(ResetLabelMacroDeviceParameter.Factory) },
			{ DigitalInputParameterId.Meter, typeof(MeterSlotParameterFactory) },
			{ DigitalInputParameterId.SignalOverload, typeof(SignalOverloadFlagParameterFactory) },
			{ DigitalInputParameterId.SampleRateConversion, typeof(SwitchParameterFactory) },
			{ DigitalInputParameterId.OwnerName, typeof(OwnerNameDeviceParameter.Factory) },
			{ DigitalInputParameterId.LocalOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) }
		};

		protected override Dictionary<DigitalInputParameterId, Type> ParameterFactories
		{
			get { return parameterFactories; }
		}
	}
	internal sealed class DigitalOutputParameterLookup : ParameterFactoryLookup< DigitalOutputParameterId>
	{
		public DigitalOutputParameterLookup()
		{
		}
		
		/// <summary>
		/// Outputs have no ownership entries, so this table holds six ids against the input table's
		/// eight; Mute is the one switch here and uses SwitchParameterFactory.
		/// </summary>
		private static readonly Dictionary< DigitalOutputParameterId, Type> parameterFactories = new Dictionary<DigitalOutputParameterId, Type>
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
			get { return parameterFactories; }
		}
	}
}
