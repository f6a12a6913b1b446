namespace LiveAudioServer
{
    using PRIRORA.WelveZo.Device;
    
    /// <summary>
    ///     Partial implementation of the DVS-side device class to specify behaviours supported.
    /// </summary>
    internal sealed class LiveDevicesBehaviour : ISpecifiesDevicesBehaviour
    {
        /// <summary>
        /// Lets device settings be edited while the device is offline, which the offline
        /// snapshotter relies on.
        /// </summary>
        public bool AllowsOfflineChanges => true;
    }
}
