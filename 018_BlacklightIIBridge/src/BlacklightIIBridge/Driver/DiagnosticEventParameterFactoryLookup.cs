/*
 * Maps diagnostic event parameter ids to the factory types that build them; the only entry sends
 * Count to EventCountDeviceParameter.Factory.
 */
namespace BlacklightIIBridge.Driver {
	using System;
	using System.Collections.Generic;
	using PRIRORA.BlacklightIIBridge;
	using PRIRORA.IODevice.Control;
	using PRIRORA.TempestDante.IODevice.Control;

	internal sealed class DiagnosticEventParameterFactoryLookup : ParameterFactoryLookup<DiagnosticEventParameterId> {
		/// <summary>
		/// Static, so every lookup instance, including the one DriverComposer registers, reads this
		/// same single-entry map.
		/// </summary>
		private static readonly Dictionary<DiagnosticEventParameterId, System.Type> factories = new Dictionary<DiagnosticEventParameterId, System.Type> {
			{
				DiagnosticEventParameterId.Count,
				typeof(EventCountDeviceParameter.Factory)
			}
		};

		protected override Dictionary<DiagnosticEventParameterId, System.Type> ParameterFactories {
			get {
				return factories;
			}
		}
	}
}
