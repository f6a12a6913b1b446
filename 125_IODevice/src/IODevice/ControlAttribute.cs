namespace PRIRORA.IODevice
{
    using System;

    /// <summary>
    /// Defines the content of the properties flag.
    /// </summary>
    [Flags]
    public enum ControlAttribute
    {
        /// <summary>
        /// Mono
        /// </summary>
        Mono = 1, 

        /// <summary>
        /// Stereo
        /// </summary>
        Stereo = 2, 

        /// <summary>
        /// 3F, 2R channels
        /// </summary>
        _3F2R = 4, 

        /// <summary>
        /// 3F, 4R channels
        /// </summary>
        _3F4R = 8
    }
}
