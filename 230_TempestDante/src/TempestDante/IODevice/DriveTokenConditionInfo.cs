using System;

using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;


namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    ///     Base class for builders of <see cref="DanteDeviceDriver" /> derived classes from device settings.
    /// </summary>
    internal abstract class DriveTokenConditionInfo : IBuildsDeviceDriversFromSettings
    {
        protected DriveTokenConditionInfo()
        { }

        /// <summary>
        /// Derived builders must supply their own public method; calling through the interface on
        /// this base always throws.
        /// </summary>
        DanteDeviceDriver IBuildsDeviceDriversFromSettings.BuildDeviceDriverFromSettings (DeviceSettings deviceSettings)
        {
            throw new NotSupportedException();
        }
    }
}
