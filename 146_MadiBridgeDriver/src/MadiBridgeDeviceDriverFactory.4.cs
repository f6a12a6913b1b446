/*
 * Creates MadiBridgeDeviceDriver instances for a host and reports that driver type, together with
 * the classification given at construction.
 */
using System;
using PRIRORA.IODevice;
using PRIRORA.MadiBridge.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace MadiBridge.Driver
{
	class MadiBridgeDeviceDriverFactory: DeviceDriverFactory
	{
		/// <summary>
		/// Stored as given; DeviceClassification returns this same object.
		/// </summary>
		readonly MadiBridgeDeviceClassification deviceClassification;


		internal MadiBridgeDeviceDriverFactory(MadiBridgeDeviceClassification deviceClassification)
		{
			this.deviceClassification = deviceClassification;
		}

		
		public override DanteDeviceClassification DeviceClassification
		{
			get
			{
				return deviceClassification;
			}
		}


		public override Type DeviceType
		{
			get { return typeof(
        MadiBridgeDeviceDriver); }
		}


		/// <summary>
		/// Each call builds a new driver, whose constructor runs FinishInit before the driver is
		/// returned.
		/// </summary>
		protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
		{
			return new MadiBridgeDeviceDriver(host, indexOnHost);
		}
	}
}
