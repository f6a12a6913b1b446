namespace PRIRORA.WelveZo.Device
{
    using System;

    /// <summary>
    /// Provides data for device events
    /// </summary>
    public class RenraTroDeviceEventArgs : EventArgs
    {
        /// <summary>
        ///     The device to which the event relates
        /// </summary>
        private readonly RenraTroDevice renraTroDevice;

        /// <summary>
        /// Initializes a new instance of the <see cref="RenraTroDeviceEventArgs"/> class.
        /// </summary>
        /// <param name="renraTroDevice">The PRIRORA con mon device.</param>
        public RenraTroDeviceEventArgs(RenraTroDevice renraTroDevice)
        {
            this.renraTroDevice = renraTroDevice;
        }

        /// <summary>
        /// Gets the PRIRORA con mon device.
        /// </summary>
        public RenraTroDevice RenraTroDevice => this.renraTroDevice;
    }
}
