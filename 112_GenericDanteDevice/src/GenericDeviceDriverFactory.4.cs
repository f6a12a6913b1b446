/*
 * Exports a shared MEF factory that builds GenericDeviceDriver instances for the Generic
 * classification. MEF supplies the classification and the ResourceImporter through the private
 * importing constructor, and every driver the factory creates receives that same ResourceImporter.
 */
namespace GenericDanteDevice
{
	using System;
	using System.ComponentModel.Composition;
	using PRIRORA.IODevice;
	using PRIRORA.TempestDante.IODevice;
	using PRIRORA.TempestDante.IODevice.Construction;

	[Export(typeof(DeviceDriverFactory))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal class GenericDeviceDriverFactory : DeviceDriverFactory
	{
		private readonly DanteDeviceClassification _device;
		private readonly ResourceImporter _outputDevice;

		[ImportingConstructor]
		private GenericDeviceDriverFactory(GenericDeviceClassification device, ResourceImporter outputDevice)
		{
			this._device = device;
			this._outputDevice = outputDevice;
		}

		public override DanteDeviceClassification DeviceClassification
		{
			get { return this._device; }
		}

		public override Type DeviceType
		{
			get { return typeof(GenericDeviceDriver); }
		}

		/// <summary>
		/// The host and index are passed straight to the driver, and the factory keeps no record of
		/// the drivers it creates.
		/// </summary>
		protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
		{
			return new GenericDeviceDriver(host, indexOnHost, this._outputDevice);
		}
	}
}
