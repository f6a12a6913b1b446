/*
 * Singleton classification describing the bridge: internal name "BLII Bridge", a display name, a
 * default device name and one model id, with a private constructor so Instance is the only object.
 */
namespace PRIRORA.BlacklightIIBridge.Driver {
	using global::BlacklightIIBridge;
	using global::BlacklightIIBridge.Driver;
	using PRIRORA.NetworkTypes.IODevice;
	using PRIRORA.IODevice.Control;
	using PRIRORA.TempestDante.IODevice;
	using PRIRORA.TempestDante.IODevice.Construction;
	using PRIRORA.TempestDante.IODevice.Control;
	using SolteRen;
	using System.Collections.Generic;

	public sealed class DeviceClassification : PriroraDeviceClassification {
		private static readonly Id64 modelId = new Id64(new byte[] { 0x00, 0x00, 0x00, 0x00, 0x06, 0x2d, 0x93, 0x01 });
		/// <summary>
		/// Static initializers run in textual order, so modelId is already set when instance is
		/// created.
		/// </summary>
		private static readonly DeviceClassification instance = new DeviceClassification();

		private DeviceClassification()
			: base("BLII Bridge") {
		}

		public static DeviceClassification Instance {
			get {
				return instance;
			}
		}

		public override string UserFriendlyName {
			get {
				return "Blacklight II Bridge";
			}
		}

		/// <summary>
		/// Yields exactly one id, the same static value on every enumeration.
		/// </summary>
		public override IEnumerable<Id64> ModelIds {
			get {
				yield return modelId;
			}
		}

		public override string DefaultName {
			get {
				return "PRIRORA-NetIO-BLII-Bridge";
			}
		}
	}
}
