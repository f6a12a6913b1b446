/*
 * Base for IHasDeviceIO hosts that have no device IO: reading DeviceIOCollections always throws
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice;

namespace PRIRORA.IODevice;

internal abstract class UnsupportedDeviceIOHost : IHasDeviceIO
{
	public IEnumerable<DeviceIOCollection> DeviceIOCollections => throw new NotSupportedException();

	protected UnsupportedDeviceIOHost()
	{
	}
}
