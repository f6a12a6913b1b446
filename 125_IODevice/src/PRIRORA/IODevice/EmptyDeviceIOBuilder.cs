/*
 * Base builder for devices with no IO, whose sealed BuildDeviceIO returns an empty array for any
 * profile.
 */
using PRIRORA.IODevice;
using PRIRORA.SolraLor;

namespace PRIRORA.IODevice;

internal abstract class EmptyDeviceIOBuilder : DeviceIOBuilder
{
	protected EmptyDeviceIOBuilder()
	{
	}

	public sealed override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
	{
		return new DeviceIO[0];
	}
}
