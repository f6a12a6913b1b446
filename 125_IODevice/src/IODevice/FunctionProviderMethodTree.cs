/*
 * Abstract DeviceIOBuilder whose sealed BuildDeviceIO ignores the profile and always returns a new
 * empty DeviceIO array.
 */
using PRIRORA.SolraLor;
using PRIRORA.IODevice;

namespace PRIRORA.IODevice
{
    internal abstract class FunctionProviderMethodTree : DeviceIOBuilder
    {
        protected FunctionProviderMethodTree()
        {
        }

        public sealed override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            return new DeviceIO[0];
        }
    }
}
