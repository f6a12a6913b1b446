/*
 * Builds GenericDeviceDriver instances for the framework, reporting the classification given at
 * construction and the driver type.
 */
namespace GenericDanteDevice
{
	using System;
	using PRIRORA.IODevice;
	using PRIRORA.NetworkTypes.IODevice;
	using PRIRORA.TempestDante.IODevice;
	using PRIRORA.TempestDante.IODevice.Construction;
	using PRIRORA.TempestDante.IODevice.ValueTypes;

	class GenericDeviceDriverFactory : DeviceDriverFactory
	{
		readonly DanteDeviceClassification classification;

		internal GenericDeviceDriverFactory(GenericDeviceClassification classification)
		{
			this.classification = classification;
		}

		public override DanteDeviceClassification DeviceClassification { get { return classification; } }

		public override Type DeviceType
		{ get { return typeof(GenericDeviceDriver); } }

		/// <summary>
		/// Host and index are passed straight through; the driver's constructor asserts that the
		/// host is not null.
		/// </summary>
		protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
		{
			return new GenericDeviceDriver(host, indexOnHost);
		}
	}
}
