/*
 * Supplies the one factory mapping for diagnostic event parameters, so EventCount is the only id
 * that resolves to a factory type through this lookup.
 */
using System;
using System.Collections.Generic;
using PRIRORA.MadiBridge;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;

namespace MadiBridge.Driver
{
	internal sealed class DiagnosticEventParameterFactoryLookup:
		ParameterFactoryLookup<DiagnosticEventParameterId>
	{
		/// <summary>
		/// Holds factory types, not instances, and every instance of the lookup returns this same
		/// static map.
		/// </summary>
		private static readonly Dictionary<DiagnosticEventParameterId, Type> parameterFactories =
			new Dictionary<DiagnosticEventParameterId, Type>
      {
        {DiagnosticEventParameterId.EventCount, typeof (EventCountDeviceParameter.Factory)}
      };

		protected override Dictionary<DiagnosticEventParameterId, Type> ParameterFactories
		{
			get { return parameterFactories; }
		}
	}
}
