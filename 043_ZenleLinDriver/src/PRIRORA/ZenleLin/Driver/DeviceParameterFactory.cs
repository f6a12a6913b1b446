/*
 * Maps five device-level parameter ids to the factory types that build them, and hands that table
 * to the ParameterFactoryLookup base through the ParameterFactories override.
 */
using PRIRORA.ZenleLin;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using System;
using System.Collections.Generic;

namespace PRIRORA.ZenleLin.Driver;

internal class DeviceParameterFactory : ParameterFactoryLookup<DeviceParameterId>
{
	/// <summary>
	/// One static table shared by every instance. Ids not listed here have no entry in it. A
	/// duplicate key would make the initializer's Add throw when the type is first initialized.
	/// </summary>
	private static readonly Dictionary<DeviceParameterId, Type> parameterFactories = new Dictionary<DeviceParameterId, Type>
	{
		{
			DeviceParameterId.Enable,
			typeof(SwitchParameterFactory)
		},
		{
			DeviceParameterId.Own,
			typeof(OwnAllUnownedDomainsDeviceParameter.Factory)
		},
		{
			DeviceParameterId.ForceOwnership,
			typeof(OwnOrTakeAllDomainsDeviceParameter.Factory)
		},
		{
			DeviceParameterId.ReleaseOwnership,
			typeof(ReleaseAllOwnedDomainsDeviceParameter.Factory)
		},
		{
			DeviceParameterId.Reset,
			typeof(PRIRORA.TempestDante.IODevice.Control.ResetDeviceMacroDeviceParameter.Factory)
		}
	};

	/// <summary>
	/// Returns the same shared dictionary on every call rather than building a copy.
	/// </summary>
	protected override Dictionary<DeviceParameterId, Type> ParameterFactories => parameterFactories;
}
