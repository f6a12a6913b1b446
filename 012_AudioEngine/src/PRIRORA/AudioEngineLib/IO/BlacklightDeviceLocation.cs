namespace PRIRORA.AudioEngineLib.IO
{
    /// <summary>
    /// Explains whether the device is connected internally or externally.
    /// </summary>
    public enum BlacklightDeviceLocation
    {
        /// <summary>
        /// The device is inserted in a slot inside the box.
        /// </summary>
        Internal = 0,

        /// <summary>
        /// The device is connected on a TB port.
        /// </summary>
        External = 1
    }
}
