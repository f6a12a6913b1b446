/*
 * Base for driver factories bound to one device type, with the classification supplied by each
 * subclass.
 */
using System;

using PRIRORA.BlacklightIIBridge.Driver.Emulation;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

using PRIRORA.BlacklightIIBridge.Driver;

namespace BlacklightIIBridge.Driver
{
	internal abstract class ActivityScope<TDevice> : DeviceDriverFactory
	{
		private readonly DanteDeviceClassification deviceClassification;

		/// <summary>
		/// Subclasses fix the classification once; it cannot change after construction.
		/// </summary>
		protected ActivityScope( DanteDeviceClassification deviceClassification )
		{
			this.deviceClassification = deviceClassification;
		}

		public override DanteDeviceClassification DeviceClassification => this.deviceClassification;
		/// <summary>
		/// Reports the generic argument as the device type, so each subclass names its device
		/// through TDevice alone.
		/// </summary>
		public override Type DeviceType => typeof( TDevice );
	}
}
