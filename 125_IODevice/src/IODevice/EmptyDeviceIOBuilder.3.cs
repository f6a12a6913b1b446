/*
 * Device-IO builder whose sealed build step returns an empty array for every family profile.
 */
using PRIRORA.IODevice;

namespace PRIRORA.IODevice
{
	internal abstract class EmptyDeviceIOBuilder : DeviceIOBuilder
	{
		public sealed override DeviceIO[] BuildDeviceIO(PRIRORA.SolraLor.IoFamilyProfile ioFamilyProfile)
		{
			return new DeviceIO[0];
		}
	}
}
