/*
 * Maps the GPI input Route parameter to the switch parameter factory, which is the table's sole
 * entry.
 */
using PRIRORA.ZenleLin;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using System;
using System.Collections.Generic;

namespace PRIRORA.ZenleLin.Driver;

internal sealed class GpiInputParameterFactory : ParameterFactoryLookup<GpiInputParameterId>
{
	/// <summary>
	/// This is the same switch factory type that the device Enable parameter uses.
	/// </summary>
	private static readonly Dictionary<GpiInputParameterId, Type> parameterFactories = new Dictionary<GpiInputParameterId, Type> { 
	{
		GpiInputParameterId.Route,
		typeof(SwitchParameterFactory)
	} };

	protected override Dictionary<GpiInputParameterId, Type> ParameterFactories => parameterFactories;
}
