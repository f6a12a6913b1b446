using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using System;

namespace PRIRORA.TempestDante.IODevice {
    /// <summary>
    /// Abstract base class for Dante device driver builders which do not support device settings.
    /// </summary>
    internal abstract class MenuItemAttributeStubLoader : IBuildsDeviceDriversFromSettings {
        protected MenuItemAttributeStubLoader() {
        }

        /// <summary>
        /// Explicit implementation, so this throws only when called through the interface.
        /// </summary>
        DanteDeviceDriver IBuildsDeviceDriversFromSettings.BuildDeviceDriverFromSettings(DeviceSettings settings) {
            throw new NotSupportedException();
        }
    }
}
