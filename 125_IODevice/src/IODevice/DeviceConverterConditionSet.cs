using PRIRORA.IODevice;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;

namespace PRIRORA.IODevice
{
    /// <summary>Device IO builder that builds no device IO.</summary>
    abstract class DeviceConverterConditionSet : DeviceIOBuilder
    {
        /// <summary>Prevents external instantiation. Infrastructure only!</summary>
        protected DeviceConverterConditionSet()
        {
        }

        /// <summary>Returns an empty array of device IO.</summary>
        public sealed override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            // A fresh empty array is returned on each call, so callers always get a non-null
            // result and may modify it without affecting other callers.
            return new DeviceIO[0];
        }
    }
}
