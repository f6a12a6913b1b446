namespace PRIRORA.Blacklight
{
    /// <summary>   Values that represent HcDeviceType. </summary>
    public enum HcDeviceType
    {
        /// <summary>   An enum constant representing the none option. </summary>
        None,
        /// <summary>   An enum constant representing the ZenleLin bridge option. </summary>
        ZenleLinBridge,
        /// <summary>   An enum constant representing the ZenleLin bridge source option. </summary>
        ZenleLinBridgeSrc,
        /// <summary>   An enum constant representing the blacklight bridge option. </summary>
        BlacklightBridge,
        /// <summary>   An enum constant representing the blacklight bridge source option. </summary>
        BlacklightBridgeSrc,
        /// <summary>   An enum constant representing the x light bridge option. </summary>
        XLightBridge
    }

    /// <summary>   Values that represent BlacklightDeviceStatusEventSource. </summary>
    public enum BlacklightDeviceStatusEventSource
    {
        /// <summary>
        /// Default value, so an uninitialised source reads as Unknown.
        /// </summary>
        Unknown,
        /// <summary>
        /// Status pushed from the blacklight side.
        /// </summary>
        BlacklightPushStatus,
        /// <summary>
        /// Status pushed from the HC side.
        /// </summary>
        HcPushStatus,
    }

    /// <summary>   Values that represent BlacklightDeviceLocation. </summary>
    public enum BlacklightDeviceLocation
    {
        /// <summary>
        /// Internal is the enum's default value, so an unset location reads as Internal.
        /// </summary>
        Internal,
        External,
    }
}
