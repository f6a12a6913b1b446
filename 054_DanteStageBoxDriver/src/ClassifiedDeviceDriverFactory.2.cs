/*
 * Builds driver factories with a classification fixed at construction and reports TDevice as the
 * device type. The base class's CreateDevice call is routed to the subclass's CreateDriver, with
 * host and index bundled into one construction-argument object.
 */
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using System;

namespace PRIRORA.DanteStageBox.Driver
{
	internal abstract class ClassifiedDeviceDriverFactory<TDevice> : DeviceDriverFactory
	{
		private readonly DanteDeviceClassification classification;

		public sealed override DanteDeviceClassification DeviceClassification => classification;

		public sealed override Type DeviceType => typeof(TDevice);

		protected abstract PRIRORA.IODevice.DeviceDriverBase CreateDriver(PRIRORA.DanteStageBox.Driver.Construction.DeviceDriverConstructionArgs args);

		protected ClassifiedDeviceDriverFactory(DanteDeviceClassification classification)
		{
			this.classification = classification;
		}

		/// <summary>
		/// Sealed, so subclasses can only supply drivers through CreateDriver. The host and index
		/// on host are passed through unchanged.
		/// </summary>
		protected sealed override PRIRORA.IODevice.DeviceDriverBase CreateDevice(PRIRORA.IODevice.IHostsDevices host, ushort indexOnHost)
		{
			return CreateDriver(new PRIRORA.DanteStageBox.Driver.Construction.DeviceDriverConstructionArgs(host, indexOnHost));
		}
	}
}
