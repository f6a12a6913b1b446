/*
 * Abstract DeviceIOBuilder whose sealed BuildDeviceIO returns a new empty array for any profile,
 * and no subclass can change that.
 */
namespace PRIRORA.IODevice
{
    using PRIRORA.IODevice;
    using PRIRORA.SolraLor;

    internal abstract class MenuItemTableBuilderType : DeviceIOBuilder
    {
        protected MenuItemTableBuilderType()
        {
        }

        public sealed override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            return new DeviceIO[0];
        }
    }
}
