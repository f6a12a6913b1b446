using System;

namespace PRIRORA.IODevice
{
    /// <summary>
    /// Formatting options when getting a string representation of a valid value.
    /// </summary>
    [Flags]
    public enum StringWriteStyles
    {
        /// <summary>
        /// Allow the <see cref="IDeviceParameter"/> to decide what's best.
        /// </summary>
        Natural = 1,

        /// <summary>
        /// Pad right side of meter string with space so meter can be removed if necessary.
        /// </summary>
        PadSpace = 2,

        /// <summary>
        /// Right justify number so decimal point falls at fixed pixel location.
        /// </summary>
        RightJustify = 4,

        /// <summary>
        /// Don't truncate words that exceed the <see cref="MaximumLabelLengthAttribute"/> values.
        /// </summary>
        NoTruncate = 8
    }
}
