/*
 * Registers with MEF, under the non-generic ParameterFactoryLookup contract, a lookup keyed by
 * DiagnosticEventParameterId whose single entry maps Count to the
 * EventCountDeviceParameter.Factory type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.BlacklightIIBridge;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Control;
using static PRIRORA.BlacklightIIBridge.DiagnosticEventParameterId;

namespace BlacklightIIBridge.Driver {
	/// <summary>
	/// The Shared creation policy makes the container hand out one instance of this lookup.
	/// </summary>
	[Export(typeof(ParameterFactoryLookup))]
	[PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
	internal sealed class ActivityCollection :
		ParameterFactoryLookup<DiagnosticEventParameterId>
	{
		/// <summary>
		/// Static, so every instance returns this same dictionary.
		/// </summary>
		private static readonly Dictionary<DiagnosticEventParameterId, Type> previousKeywords =
			new Dictionary<DiagnosticEventParameterId, Type>
				{{Count, typeof(EventCountDeviceParameter.Factory)}};

		protected override Dictionary<DiagnosticEventParameterId, Type> ParameterFactories {
			get { return previousKeywords; }
		}
	}
}
