/*
 * Supplies the factory table for diagnostic event parameters. It holds a single entry, the event
 * count, which the lookup base class reads through the overridden property.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.MadiBridge;
using PRIRORA.TempestDante.IODevice.Control;

namespace MadiBridge.Driver {
	internal sealed class ConfigListDirectoryManager : ParameterFactoryLookup<DiagnosticEventParameterId> {
		private static readonly Dictionary<DiagnosticEventParameterId, Type> parameterFactories = new Dictionary<DiagnosticEventParameterId, Type> {
			{
				DiagnosticEventParameterId.EventCount,
				typeof(EventCountDeviceParameter.Factory)
			}
		};

		protected override Dictionary<DiagnosticEventParameterId, Type> ParameterFactories {
			get {
				return parameterFactories;
			}
		}
	}
}
