namespace PRIRORA.WelveZo.Device
{
    /// <summary>
    /// Public entry for the auto-validation timeout that TxManager shares across all devices.
    /// </summary>
    public sealed class TxManagerController
    {
        /// <summary>
        /// Sets the number of milliseconds to wait before auto-validating a device activity.
        /// </summary>
        public static void SetAutoValidateTimeout(uint timeout) => TxManager.SetAutoValidateTimeout(timeout);

        /// <summary>
        /// Gets the number of milliseconds to wait before auto-validating a device activity.
        /// </summary>
        public static uint GetAutoValidateTimeout() => TxManager.GetAutoValidateTimeout();
    }
}
