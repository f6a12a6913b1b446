/*
 * Abstract device-driver factory base that reports a classification fixed at construction and
 * gives its type argument T as the device type.
 */
using PRIRORA;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.JalveVik;
using System;

namespace SB_16_12.Driver
{
	internal abstract class ClassifiedDeviceDriverFactory<T> : DeviceDriverFactory
	{
		private readonly	DanteDeviceClassification			deviceClassification;

		protected ClassifiedDeviceDriverFactory(DanteDeviceClassification classification)
		{
			deviceClassification = classification;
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
			get
			{
				// Taken from the type argument, so each closed generic subclass reports its own
				// type with no stored field.
				return typeof(T);
			}
		}
	}
}
