/*
 * Maps the diagnostic event Count parameter id to the event count factory type, which is the only
 * entry in the table this lookup returns.
 */
using PRIRORA.ZenleLin;
using PRIRORA.TempestDante.IODevice.Control;
using System;
using System.Collections.Generic;

namespace PRIRORA.ZenleLin.Driver;

internal sealed class DiagnosticEventParameterFactory : PRIRORA.IODevice.Control.ParameterFactoryLookup<DiagnosticEventParameterId>
{
	/// <summary>
	/// Static, so it is created once when the type is initialized and shared by every instance.
	/// </summary>
	private static readonly Dictionary<DiagnosticEventParameterId, Type> parameterFactories = new Dictionary<DiagnosticEventParameterId, Type> { 
	{
		DiagnosticEventParameterId.Count,
		typeof(PRIRORA.TempestDante.IODevice.Control.EventCountDeviceParameter.Factory)
	} };

	protected override Dictionary<DiagnosticEventParameterId, Type> ParameterFactories => parameterFactories;
}
