/*
 * Supplies the one factory type for diagnostic event parameters: Count, built by the event count
 * factory.
 */
using System;
using System.Collections.Generic;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.DanteStageBox.Driver
{
	internal sealed class DiagnosticEventParameterFactoryLookup : ParameterFactoryLookup<DiagnosticEventParameterId>
	{
		private static readonly Dictionary<DiagnosticEventParameterId,Type> parameterFactories = new Dictionary<DiagnosticEventParameterId,Type>
		{
			{ DiagnosticEventParameterId.Count, typeof(EventCountDeviceParameter.Factory) },
		};

		/// <summary>
		/// Returns the shared single-entry static table.
		/// </summary>
		protected override Dictionary<DiagnosticEventParameterId,Type> ParameterFactories { get { return parameterFactories; } }
	}
}
