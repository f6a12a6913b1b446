/*
 * Abstract base for device driver factories that ties a factory to the device class given as T.
 * The classification passed to the constructor is reported as DeviceClassification, and DeviceType
 * is typeof(T), so a subclass only chooses T and its classification.
 */
using System;
using PRIRORA.TempestDante.IODevice.Construction;

namespace SB_16_12.Driver
{
	/// <summary>
	/// Device driver factory for devices of type <typeparamref name="T"/>.
	/// </summary>
	internal abstract class DeviceDriverFactoryBase<T> : DeviceDriverFactory
	{
		/// <summary>
		/// Set once in the constructor and read-only afterwards.
		/// </summary>
		readonly PRIRORA.TempestDante.IODevice.DanteDeviceClassification deviceClassification;

		/// <summary>Constructor.</summary>
		protected DeviceDriverFactoryBase(PRIRORA.TempestDante.IODevice.DanteDeviceClassification deviceClassification)
		{
			this.deviceClassification = deviceClassification;
		}
		/// <inheritdoc />
		public override PRIRORA.TempestDante.IODevice.DanteDeviceClassification DeviceClassification { get { return deviceClassification; } }

		/// <inheritdoc />
		public override Type DeviceType { get { return typeof(T); } }
	}
}
