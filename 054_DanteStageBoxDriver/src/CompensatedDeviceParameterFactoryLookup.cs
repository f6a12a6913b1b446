/*
 * Supplies the factory type for each device-level parameter id of a compensated device, through a
 * static table built once and shared by every instance.
 */
using System;
using System.Collections.Generic;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.DanteStageBox.Driver
{
	/// <summary>
	/// Left unsealed. Compared with the device lookup, it lacks the clear-all, reset-all,
	/// recalibrate, device reset and ownership macro entries.
	/// </summary>
	internal class CompensatedDeviceParameterFactoryLookup : ParameterFactoryLookup<CompensatedDeviceParameterId>
	{
		private static readonly Dictionary<CompensatedDeviceParameterId,Type> parameterFactories = new Dictionary<CompensatedDeviceParameterId,Type>{
			{ CompensatedDeviceParameterId.OperatingLevel, typeof(IntParameterFactory) },
			{ CompensatedDeviceParameterId.AutoPadEnable, typeof(SwitchParameterFactory) },
			{ CompensatedDeviceParameterId.AnySignalClipped, typeof(LogicalOrParameterFactory) },
			{ CompensatedDeviceParameterId.AnyAttentionEngaged, typeof(LogicalOrParameterFactory) },
			{ CompensatedDeviceParameterId.OwnerName, typeof(OwnerNameDeviceParameter.Factory) },
			{ CompensatedDeviceParameterId.LocalOwnership, typeof(LocalOwnershipStateDeviceParameter.Factory) },
            { CompensatedDeviceParameterId.DeviceProtect, typeof(SwitchParameterFactory) },
        };

		/// <summary>
		/// Returns the shared static table, not a copy.
		/// </summary>
		protected override Dictionary<CompensatedDeviceParameterId,Type> ParameterFactories { get { return parameterFactories; } }
	}
}
