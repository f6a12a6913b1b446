using PRIRORA.IODevice;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Provides data for an event that is passed by a DanteDevice Driver.
    /// </summary>
    public class DanteDeviceEventArgs : DeviceEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the DanteDeviceEventArgs class.
        /// </summary>
        /// <param name="danteDevice">The DanteDeviceDriver that raised the event.</param>
        public DanteDeviceEventArgs(DanteDeviceDriver danteDevice) : base(danteDevice)
        {
        }

        /// <summary>
        /// Gets the DanteDeviceDriver that raised the event.
        /// </summary>
        public DanteDeviceDriver DanteDevice => DeviceDriver as DanteDeviceDriver;
    }
}
