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
        NoTruncate = 8,

        /// <summary>
        /// Writing device memory: a string longer than the space is cut to fit.
        /// </summary>
        TRUNCATE = 0,

        /// <summary>
        /// Writing device memory: a string longer than the space is not written.
        /// </summary>
        TOO_LONG_FAIL = 16,

        /// <summary>
        /// Writing device memory: a shorter string is padded with zero bytes to the full length.
        /// </summary>
        PAD = 32,

        /// <summary>
        /// Writing device memory, with <see cref="PAD"/>: the padding goes before the text.
        /// </summary>
        PAD_START = 64,

        /// <summary>
        /// Writing device memory: the text ends at a zero terminator or fills the full length.
        /// </summary>
        UntilTerminatorOrFullLength = PAD
    }
}
