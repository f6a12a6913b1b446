/*
 * Creates MadiBridgeDeviceDriver instances. It reports the classification passed to its
 * constructor and the driver type, and CreateDevice builds a new driver for the given host and the
 * device's index on that host.
 */
using System;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.MadiBridge;
using PRIRORA.MadiBridge.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.MadiBridge.Driver
{
	internal class MadiBridgeDeviceDriverFactory : DeviceDriverFactory
	{
		private readonly MadiBridgeDeviceClassification classification;

		internal MadiBridgeDeviceDriverFactory(MadiBridgeDeviceClassification classification)
		{
			this.classification = classification;
		}

		public override DanteDeviceClassification DeviceClassification
		{
			get { return classification; }
		}

		public override Type DeviceType
		{
			get { return typeof(MadiBridgeDeviceDriver); }
		}

		protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
		{
			return new MadiBridgeDeviceDriver(host, indexOnHost);
		}
	}
}
