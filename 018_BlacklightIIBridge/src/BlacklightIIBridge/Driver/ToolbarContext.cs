/*
 * Exports a shared ParameterFactoryLookup for DeviceParameterId whose factory map is empty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.BlacklightIIBridge;
using PRIRORA.IODevice.Control;

namespace BlacklightIIBridge.Driver {
	[Export(typeof(ParameterFactoryLookup))]
	[PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
	internal class ToolbarContext :
		ParameterFactoryLookup<DeviceParameterId>
	{
		/// <summary>
		/// Nothing is added to this static map, so this lookup holds no id-to-factory entries.
		/// </summary>
		private static readonly Dictionary<DeviceParameterId, Type> previousKeywords =
			new Dictionary<DeviceParameterId, Type>();

		protected override Dictionary<DeviceParameterId, Type> ParameterFactories {
			get { return previousKeywords; }
		}
	}
}
