using System;
using System.Collections.Generic;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.SB_16_12;

namespace SB_16_12.Driver
{
	/// <summary>
	/// Exposes the parameter factories of the digital input parameters.
	/// </summary>
	internal sealed class DigitalInputParameterFactories : PRIRORA.IODevice.Control.ParameterFactoryLookup<PRIRORA.SB_16_12.DigitalInputParameterId>
	{
		/// <summary>Constructor.</summary>
		public DigitalInputParameterFactories() {}
		
		/// <summary>
		/// Map of parameter IDs to parameter factory class types
		/// </summary>
		static readonly Dictionary<DigitalInputParameterId, Type> parameterFactories = new Dictionary<DigitalInputParameterId, Type> {
			{DigitalInputParameterId.UpperMachineLabel, typeof(StringParameterFactory) },
			{DigitalInputParameterId.LowerMachineLabel, typeof(StringParameterFactory) },
			{DigitalInputParameterId.ResetMacro, typeof(ResetLabelMacroDeviceParameter.Factory) },
			{DigitalInputParameterId.MeterSlot, typeof(MeterSlotParameterFactory) },
			{DigitalInputParameterId.SignalOverload, typeof(SignalOverloadFlagParameterFactory) },
			{DigitalInputParameterId.SignalEnabled, typeof(SwitchParameterFactory) },
			{DigitalInputParameterId.OwnerName, typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.OwnerNameDeviceParameter.Factory) },
			{DigitalInputParameterId.OwnerState, typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.LocalOwnershipStateDeviceParameter.Factory) }
		};
		
		/// <summary>
		/// Map of parameter IDs to parameter factory class types
		/// </summary>
		protected override Dictionary<DigitalInputParameterId, Type> ParameterFactories { get { return parameterFactories; } }
	}
}
