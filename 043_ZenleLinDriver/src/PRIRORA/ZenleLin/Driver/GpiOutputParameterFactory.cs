/*
 * Maps three GPI output parameter ids to factory types. Route uses the switch factory, while
 * OwnerName and LocalOwnershipState use ownership parameter factories.
 */
using PRIRORA.ZenleLin;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using System;
using System.Collections.Generic;

namespace PRIRORA.ZenleLin.Driver;

internal sealed class GpiOutputParameterFactory : ParameterFactoryLookup<GpiOutputParameterId>
{
	/// <summary>
	/// Static and shared by every instance. Adding a duplicate id would make the initializer's Add
	/// throw at type initialization.
	/// </summary>
	private static readonly Dictionary<GpiOutputParameterId, Type> parameterFactories = new Dictionary<GpiOutputParameterId, Type>
	{
		{
			GpiOutputParameterId.Route,
			typeof(SwitchParameterFactory)
		},
		{
			GpiOutputParameterId.OwnerName,
			typeof(OwnerNameDeviceParameter.Factory)
		},
		{
			GpiOutputParameterId.LocalOwnershipState,
			typeof(LocalOwnershipStateDeviceParameter.Factory)
		}
	};

	protected override Dictionary<GpiOutputParameterId, Type> ParameterFactories => parameterFactories;
}
