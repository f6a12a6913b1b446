/*
 * Abstract base for the device-driver builders that receives three shared services by MEF field
 * import and exposes them read-only to subclasses and callers. Field imports are set after
 * construction, so these properties return null if read from a subclass constructor.
 */
using System.ComponentModel.Composition;

using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    ///     Base class for the IO device builders, giving access to the shared device services.
    /// </summary>
    internal abstract class ContextTypeConditionInfo
    {
        [Import] private PRIRORA.TempestDante.BrowsedDeviceIndexAllocator indexAllocator;
        [Import] private GlobalDanteDeviceDriversFactory driversFactory;
        [Import] private DevicesHost devicesHost;

        #region Utility properties

        public GlobalDanteDeviceDriversFactory SelectDomain
        {
            get { return this.driversFactory; }
        }

        public DevicesHost DeployDrive
        {
            get { return this.devicesHost; }
        }

        public PRIRORA.TempestDante.BrowsedDeviceIndexAllocator GenerateActivator
        {
            get { return this.indexAllocator; }
        }

        #endregion
    }
}
