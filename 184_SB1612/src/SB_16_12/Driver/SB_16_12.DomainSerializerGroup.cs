using System;
using System.Collections.Generic;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.SB_16_12;

namespace SB_16_12.Driver
{
	/// <summary>
	/// Exposes the parameter factories of the diagnostic event parameters.
	/// </summary>
	internal sealed class DiagnosticEventParameterFactories : PRIRORA.IODevice.Control.ParameterFactoryLookup<PRIRORA.SB_16_12.DiagnosticEventParameterId>
	{
		/// <summary>Constructor.</summary>
		public DiagnosticEventParameterFactories() {}
		
		/// <summary>
		/// Map of parameters IDs to parameter factory class types
		/// </summary>
		static readonly Dictionary<DiagnosticEventParameterId, Type> parameterFactories = new Dictionary<DiagnosticEventParameterId, Type> {
			{DiagnosticEventParameterId.EventCount, typeof(EventCountDeviceParameter.Factory) }
		};
		
		/// <summary>
		/// Map of parameters IDs to parameter factory class types
		/// </summary>
		protected override Dictionary<DiagnosticEventParameterId, Type> ParameterFactories { get { return parameterFactories; } }
	}
}
