using System;
using System.ComponentModel.Composition;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace SB_32_24.Driver
{
	/// <summary>
	/// The factory for the driver.
	/// This is [could be] used by the tempest library to create a DeviceDriver
	/// for a DeviceDatabaseSchema.MasterDeviceRow.
	/// </summary>
	[Export(typeof(DeviceDriverFactory))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	internal abstract class DanteDeviceDriverFactory<TDevice> : DeviceDriverFactory
	{
		/// <summary>
		/// Set once in the constructor and reported unchanged through DeviceClassification.
		/// </summary>
		private readonly DanteDeviceClassification deviceClassification;

		/// <summary>
		/// A subclass supplies the classification. The device type is fixed by TDevice.
		/// </summary>
		protected DanteDeviceDriverFactory(DanteDeviceClassification deviceClassification)
		{
			this.deviceClassification = deviceClassification;
		}

		public override DanteDeviceClassification DeviceClassification
		{
			get { return deviceClassification; }
		}

		/// <summary>
		/// Reports the closed generic argument, so each concrete subclass reports its own device
		/// type.
		/// </summary>
		public override Type DeviceType
		{
			get { return typeof (TDevice); }
		}
	}
}
