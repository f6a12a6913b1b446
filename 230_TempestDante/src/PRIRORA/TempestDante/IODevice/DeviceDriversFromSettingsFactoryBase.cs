using System;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Parent class of all domain/settings- and browse-based device driver factories.
    /// </summary>
    internal abstract class DeviceDriversFromSettingsFactoryBase : IBuildsDeviceDriversFromSettings
    {
        protected DeviceDriversFromSettingsFactoryBase()
        {
        }

        /// <summary>
        /// This class implements the interface only in name; a derived type must provide building,
        /// or this throws.
        /// </summary>
        DanteDeviceDriver IBuildsDeviceDriversFromSettings.BuildDeviceDriverFromSettings(DeviceSettings deviceSettings)
        {
            throw new NotSupportedException();
        }
    }
}
