/*
 * Abstract DeviceIOBuilder whose sealed BuildDeviceIO ignores the profile and returns a fresh
 * empty array that subclasses cannot override.
 */
using PRIRORA.IODevice;
using PRIRORA.SolraLor;

namespace PRIRORA.IODevice
{
	internal abstract class PartitionEventArgsOutlineAttribute : DeviceIOBuilder
	{
		protected PartitionEventArgsOutlineAttribute()
		{
		}

		public sealed override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
		{
			return new DeviceIO[0];
		}
	}
}
