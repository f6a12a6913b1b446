/*
 * Abstract IHasDeviceIO base whose DeviceIOCollections getter throws NotSupportedException, so
 * reading the collections through it fails.
 */
using PRIRORA.IODevice;
using System;
using System.Collections.Generic;

namespace PRIRORA.IODevice
{
	internal abstract class PackageLoaderOutlineAttribute : IHasDeviceIO
	{
		protected PackageLoaderOutlineAttribute()
		{
		}

		public IEnumerable<DeviceIOCollection> DeviceIOCollections
		{
			get
			{
				throw new NotSupportedException();
			}
		}
	}
}
