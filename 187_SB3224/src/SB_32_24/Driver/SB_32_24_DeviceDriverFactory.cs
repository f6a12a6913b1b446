using System;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace SB_32_24.Driver
{
	/// <summary>
	/// Base factory for SB 32.24 device drivers of the given driver type.
	/// </summary>
	internal abstract class SB_32_24_DeviceDriverFactory<TDriver> : DeviceDriverFactory
	{
		private readonly DanteDeviceClassification classification;

		/// <summary>
		/// The classification is stored once, and the factory has no setter to change it.
		/// </summary>
		protected SB_32_24_DeviceDriverFactory( DanteDeviceClassification classification )
		{
			this.classification = classification;
		}

		public override DanteDeviceClassification DeviceClassification
		{
			get { return this.classification; }
		}

		public override Type DeviceType
		{
			// The reported type is the generic argument, so each derived factory names its own
			// driver type.
			get { return typeof( TDriver ); }
		}
	}
}
