using System;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;



namespace SB_32_24.Driver
{
	/// <summary>
	///     Provide a mean for constructing device driver for Dante device listing information.
	/// </summary>
	abstract class DeviceDriverFactoryBase<T>: DeviceDriverFactory
	{
		/// <summary>
		/// The classification is fixed when the object is built, and each subclass supplies its
		/// own.
		/// </summary>
		protected DeviceDriverFactoryBase(DanteDeviceClassification DeviceClassification)
		{
			this.DeviceClassification = DeviceClassification;
		}


		#region public override DanteDeviceClassification DeviceClassification {get;}
		/// <summary>
		/// This is a get-only auto-property, so it can be assigned only in the constructor.
		/// </summary>
		public override DanteDeviceClassification DeviceClassification {get;}
		#endregion
		#region public override Type DeviceType { get; }
		/// <summary>
		/// The device type comes from the generic argument alone.
		/// </summary>
		public override Type DeviceType { get { return typeof (T);} }
		#endregion
	}
}
