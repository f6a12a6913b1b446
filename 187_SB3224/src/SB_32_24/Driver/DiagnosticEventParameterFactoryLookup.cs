/*
 * Maps the single diagnostic-event parameter id, EventCount, to its factory type and exports the
 * lookup as one shared part.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;

using PRIRORA.SB_32_24;

using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Control;

namespace SB_32_24.Driver
{
	/// <summary>
	/// Shared export, so one instance serves all importers.
	/// </summary>
	[Export(typeof(ParameterFactoryLookup))][PartCreationPolicy(CreationPolicy.Shared)]
	sealed class DiagnosticEventParameterFactoryLookup : ParameterFactoryLookup<DiagnosticEventParameterId>
	{
		/// <summary>
		/// Holds one entry. Any other id has no factory here.
		/// </summary>
		static readonly Dictionary<DiagnosticEventParameterId, Type> factories = new Dictionary<DiagnosticEventParameterId, Type>
		{
			{ DiagnosticEventParameterId.EventCount, typeof(EventCountDeviceParameter.Factory) }
		};

		/// <summary>
		/// Returns the static map itself.
		/// </summary>
		protected override Dictionary<DiagnosticEventParameterId, Type> ParameterFactories => factories;
	}
}
