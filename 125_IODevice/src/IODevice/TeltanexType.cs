namespace PRIRORA.IODevice
{
    using System;

    /// <summary>
    /// Represents possible device types.
    /// </summary>
    [Flags]
    public enum TeltanexType
    {
        /// <summary>
        /// The device is an output device.
        /// </summary>
        childHandler = 1,
            
        /// <summary>
        /// The device is an input device.
        /// </summary>
        sessionPosition = 2,

        /// <summary>
        /// The device produces an embedded signal.
        /// </summary>
        idInstance = 4,

        /// <summary>
        /// The device consumes an embedded signal.
        /// </summary>
        userDataAvailable = 8,
    }
}
