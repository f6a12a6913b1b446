using System;
using System.Collections.Generic;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.SB_16_12;

namespace SB_16_12.Driver
{
	/// <summary>
	/// Exposes the parameter factories of the digital output parameters.
	/// </summary>
	internal sealed class DigitalOutputParameterFactories : PRIRORA.IODevice.Control.ParameterFactoryLookup<PRIRORA.SB_16_12.DigitalOutputParameterId>
	{
		/// <summary>Constructor.</summary>
		public DigitalOutputParameterFactories() {}
		
		/// <summary>
		/// Map of parameter IDs to parameter factory class types
		/// </summary>
		static readonly Dictionary<DigitalOutputParameterId, Type> parameterFactories = new Dictionary<DigitalOutputParameterId, Type> {
			{DigitalOutputParameterId.UpperMachineLabel, typeof(StringParameterFactory) },
			{DigitalOutputParameterId.LowerMachineLabel, typeof(StringParameterFactory) },
			{DigitalOutputParameterId.ResetMacro, typeof(ResetLabelMacroDeviceParameter.Factory) },
			{DigitalOutputParameterId.MeterSlot, typeof(MeterSlotParameterFactory) },
			{DigitalOutputParameterId.SignalOverload, typeof(SignalOverloadFlagParameterFactory) },
			{DigitalOutputParameterId.SignalEnabled, typeof(SwitchParameterFactory) }
		};
		
		/// <summary>
		/// Map of parameter IDs to parameter factory class types
		/// </summary>
		protected override Dictionary<DigitalOutputParameterId, Type> ParameterFactories { get { return parameterFactories; } }
	}
}
