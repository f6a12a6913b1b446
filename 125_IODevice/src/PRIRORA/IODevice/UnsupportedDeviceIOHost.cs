/*
 * Base device-IO host whose DeviceIOCollections getter throws NotSupportedException instead of
 * returning collections.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice;

namespace PRIRORA.IODevice
{
	internal abstract class UnsupportedDeviceIOHost : IHasDeviceIO
	{
		public IEnumerable<DeviceIOCollection> DeviceIOCollections
		{
			get { throw new NotSupportedException(); }
		}
	}
}
