namespace PRIRORA.AudioEngineLib.IO
{
    /// <summary>
    /// These values come from the device status. ResolveHcDeviceType has no case for
    /// BlacklightBridgeSrc, so that value resolves to a null device type.
    /// </summary>
    internal enum HcDeviceType
    {
        /// <summary>
        /// No device is attached
        /// </summary>
        None = 0,

        /// <summary>
        /// Dante device that doesn't support SRC
        /// </summary>
        ZenleLinBridge = 1,

        /// <summary>
        /// Dante device that supports SRC
        /// </summary>
        ZenleLinBridgeSrc = 2,

        /// <summary>
        /// Blacklight bridge.
        /// </summary>
        BlacklightBridge = 3,

        /// <summary>
        /// Blacklight bridge with SRC.
        /// </summary>
        BlacklightBridgeSrc = 4,

        /// <summary>
        /// X-Light bridge.
        /// </summary>
        XLightBridge = 5,
    }
}
