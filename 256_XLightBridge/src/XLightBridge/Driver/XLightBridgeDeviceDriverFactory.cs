/*
 * Abstract base for device driver factories that report a fixed device classification, set once by
 * the subclass constructor, and a device type taken from the TDevice type argument.
 */
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace XLightBridge.Driver
{
	internal abstract class XLightBridgeDeviceDriverFactory<TDevice> : DeviceDriverFactory
	{
		private readonly DanteDeviceClassification deviceClassification;

		protected XLightBridgeDeviceDriverFactory(DanteDeviceClassification classification) : base()
		{
			this.deviceClassification = classification;
		}

		public override DanteDeviceClassification DeviceClassification
		{
			get
			{
				return this.deviceClassification;
			}
		}

		/// <summary>
		/// Comes from the type argument alone, so every factory built for the same TDevice reports
		/// the same type.
		/// </summary>
		public override System.Type DeviceType
		{
			get
			{
				return typeof(TDevice);
			}
		}
	}
}
