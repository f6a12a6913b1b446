/*
 * Singleton detected-device check that accepts a driver only when its classification equals the
 * bridge DeviceClassification singleton.
 */
namespace PRIRORA.BlacklightIIBridge.Driver {
	using PRIRORA.IODevice;
	using PRIRORA.TempestDante.IODevice;

	public sealed class BlacklightBridgeDeviceChecker : IChecksDetectedDevices {
		private static readonly BlacklightBridgeDeviceChecker instance = new BlacklightBridgeDeviceChecker();

		private BlacklightBridgeDeviceChecker() {
		}

		public static BlacklightBridgeDeviceChecker Instance {
			get {
				return instance;
			}
		}

		public bool CheckDevice(DanteDeviceDriver danteDevice) {
			// A null danteDevice throws NullReferenceException when Classification is read.
			return DeviceClassification.Instance.Equals(danteDevice.Classification);
		}
	}
}
