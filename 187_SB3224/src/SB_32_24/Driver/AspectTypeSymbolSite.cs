using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;


namespace SB_32_24.Driver
{
	/// <summary>
	/// Base class for driver factory classes. Is not specific to B type or A type.
	/// </summary>
	internal abstract class AspectTypeSymbolSite<TDriver> : DeviceDriverFactory
	{
		/// <summary>
		/// Fixed at construction and reported unchanged as the factory's classification.
		/// </summary>
		private readonly DanteDeviceClassification classification;
		protected AspectTypeSymbolSite(DanteDeviceClassification classification)
		{ this.classification = classification; }
		public override DanteDeviceClassification DeviceClassification { get { return classification; } }
		/// <summary>
		/// Reports the driver type the factory stands for, taken from the type argument.
		/// </summary>
		public override System.Type DeviceType { get { return typeof (TDriver); } }
	}
}
