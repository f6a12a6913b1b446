/*
 * Base for driver factories that are bound to one classification when constructed and report T as
 * their device type; DeviceDriver.Factory derives from it and adds only CreateDevice.
 */
namespace BlacklightIIBridge.Driver {
	using PRIRORA.IODevice;
	using PRIRORA.TempestDante.IODevice;
	using PRIRORA.TempestDante.IODevice.Construction;

	internal abstract class ClassifiedDeviceDriverFactory<T> : DeviceDriverFactory {
		private readonly DanteDeviceClassification classification;

		protected ClassifiedDeviceDriverFactory(DanteDeviceClassification classification) {
			this.classification = classification;
		}

		public override DanteDeviceClassification DeviceClassification {
			get {
				return this.classification;
			}
		}

		public override System.Type DeviceType {
			get {
				return typeof(T);
			}
		}
	}
}
