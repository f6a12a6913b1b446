using System.ComponentModel.Composition;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Base class for building device driver objects.
    /// </summary>
    internal abstract class DeviceDriversBuilderBase
    {
        /// <summary>
        /// These are filled by MEF property import after construction, so they are null inside a
        /// derived constructor.
        /// </summary>
        [Import]
        private DanteDevicesHost devicesHost;
        [Import]
        private BrowsedDeviceIndexAllocator indexAllocator;
        [Import]
        private GlobalDanteDeviceDriversFactory driversFactory;

        protected DeviceDriversBuilderBase()
        {
        }

        /// <summary>
        /// Gets the MEF object containing all known Dante IODevice driver types.
        /// </summary>
        public GlobalDanteDeviceDriversFactory DriversFactory
        {
            get
            {
                return driversFactory;
            }
        }

        /// <summary>
        /// Gets the MEF object containing all known hosted device driver objects.
        /// </summary>
        public DanteDevicesHost DevicesHost
        {
            get
            {
                return devicesHost;
            }
        }

        /// <summary>
        /// Gets the MEF object that allocates indexes for browsed devices.
        /// </summary>
        public BrowsedDeviceIndexAllocator IndexAllocator
        {
            get
            {
                return indexAllocator;
            }
        }
    }
}
