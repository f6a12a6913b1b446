/*
 * Tells the driver framework which classification it serves and creates a bridge driver for a
 * given host and index. The classification is fixed at construction, and DeviceType names the
 * class that CreateDevice creates.
 */
using PRIRORA.IODevice;
using PRIRORA.MadiBridge.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace MadiBridge.Driver {
	internal class ResourceContextDirectoryManager : DeviceDriverFactory {
		private readonly MadiBridgeDeviceClassification deviceClassification;

		public override DanteDeviceClassification DeviceClassification => deviceClassification;

		public override System.Type DeviceType => typeof(RegistryLayoutDirectoryManager);

		internal ResourceContextDirectoryManager(MadiBridgeDeviceClassification deviceClassification) {
			this.deviceClassification = deviceClassification;
		}

		/// <summary>
		/// Each call returns a new driver, which runs FinishInit in its constructor.
		/// </summary>
		protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost) {
			return new RegistryLayoutDirectoryManager(host, indexOnHost);
		}
	}
}
