/*
 * Wires the bridge into the framework: ComposeDriver first registers both parameter factory
 * lookups with ParameterFactoryRepository, then registers a DeviceDriver.Factory bound to the
 * DeviceClassification singleton with GlobalDanteDeviceDriversFactory.
 */
namespace PRIRORA.BlacklightIIBridge.Driver {
	using PRIRORA.IODevice.Control;
	using PRIRORA.TempestDante.IODevice;

	using PRIRORA.TempestDante.IODevice.Control;
	using global::BlacklightIIBridge.Driver;
	using PRIRORA.TempestDante.IODevice.Construction;

	public static class DriverComposer {
		public static void ComposeDriver() {
			RegisterParameterFactories();
			RegisterDeviceDriverFactory();
		}

		private static void RegisterParameterFactories() {
			// Each call passes new lookup objects, though both read static maps shared by every
			// instance.
			ParameterFactoryRepository.Instance.RegisterParameterFactoryLookups(new DeviceParameterFactoryLookup(), new DiagnosticEventParameterFactoryLookup());
		}

		private static void RegisterDeviceDriverFactory() {
			GlobalDanteDeviceDriversFactory.Instance.RegisterDeviceDriverFactory(new DeviceDriver.Factory(DeviceClassification.Instance));
		}
	}
}
