/*
 * Two abstract placeholder bases for builder and host contracts: one sealed BuildDeviceIO returns
 * an empty DeviceIO array for any profile, the other throws NotSupportedException from both
 * environment properties.
 */
using System;

using PRIRORA.IODevice;

namespace PRIRORA.IODevice
{
    internal abstract class WindowInvokerDirectoryManager : DeviceIOBuilder
    {
        protected WindowInvokerDirectoryManager() { }
        /// <summary>
        /// Sealed, so subclasses cannot override it; the profile is ignored.
        /// </summary>
        public sealed override DeviceIO[] BuildDeviceIO(PRIRORA.SolraLor.IoFamilyProfile ioFamilyProfile) { return new DeviceIO[0]; }
    }

    internal abstract class DeviceSetDirectoryManager : ISpecifiesLocalHostEnvironment
    {
        protected DeviceSetDirectoryManager() { }
        PRIRORA.SolraLor.HostID ISpecifiesLocalHostEnvironment.LocalHostId { get { throw new NotSupportedException(); } }
        SampleRateStatus ISpecifiesLocalHostEnvironment.SampleRateStatus { get { throw new NotSupportedException(); } }
    }
}
