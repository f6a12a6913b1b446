/*
 * Maps each device-wide parameter of a compensated device to the factory type the base lookup
 * uses, covering connected device count, aggregate phantom and overload flags, ownership and the
 * gain compensation switch.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.SB_32_24.Driver
{
	internal class CompensatedDeviceParameterLookup : ParameterFactoryLookup<CompensatedDeviceParameterId>
	{
		public CompensatedDeviceParameterLookup()
		{
		}

		/// <summary>
		/// AnyPhantomPowerOn and AnySignalOverload both use LogicalOrParameterFactory; the table is
		/// static, shared by every instance, and a duplicate id would make the type initializer
		/// throw.
		/// </summary>
		private static readonly Dictionary<CompensatedDeviceParameterId, Type> parameterFactories = new Dictionary<CompensatedDeviceParameterId, Type>
		{
			{ CompensatedDeviceParameterId.ConnectedDeviceCount, typeof(IntParameterFactory) },
			{ CompensatedDeviceParameterId.AnyPhantomPowerOn, typeof(LogicalOrParameterFactory) },
			{ CompensatedDeviceParameterId.AnySignalOverload, typeof(LogicalOrParameterFactory) },
			{ CompensatedDeviceParameterId.OwnerName, typeof(OwnerNameDeviceParameter.Factory) },
			{ CompensatedDeviceParameterId.LocalOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
			{ CompensatedDeviceParameterId.GainCompensation, typeof(SwitchParameterFactory) }
		};

		protected override Dictionary<CompensatedDeviceParameterId, Type> ParameterFactories
		{
			get { return parameterFactories; }
		}
	}
}
