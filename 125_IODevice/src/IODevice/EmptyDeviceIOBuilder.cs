/*
 * Base for builders that yield no device I/O: the sealed BuildDeviceIO returns a new empty array
 * for any profile.
 */
using PRIRORA.IODevice;

namespace PRIRORA.IODevice
{
    internal abstract class EmptyDeviceIOBuilder : DeviceIOBuilder
    {
        protected EmptyDeviceIOBuilder() { }

        public sealed override DeviceIO[] BuildDeviceIO(PRIRORA.SolraLor.IoFamilyProfile ioFamilyProfile)
        {
            return new DeviceIO[0];
        }
    }
}
