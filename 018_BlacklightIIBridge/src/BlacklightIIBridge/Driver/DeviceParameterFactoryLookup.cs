/*
 * Gives the parameter factory repository a lookup from device parameter ids to factory types; the
 * static map starts empty, nothing here adds to it, and all instances share it.
 */
namespace BlacklightIIBridge.Driver {
	using System;
	using System.Collections.Generic;
	using PRIRORA.BlacklightIIBridge;
	using PRIRORA.IODevice.Control;
	using PRIRORA.TempestDante.IODevice.Control;

	internal class DeviceParameterFactoryLookup : ParameterFactoryLookup<DeviceParameterId> {
		private static readonly Dictionary<DeviceParameterId, Type> factories = new Dictionary<DeviceParameterId, Type>();

		protected override Dictionary<DeviceParameterId, Type> ParameterFactories {
			get {
				return factories;
			}
		}
	}
}
