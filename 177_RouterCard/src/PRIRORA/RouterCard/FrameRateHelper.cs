using System;
using PRIRORA.IODevice;

namespace PRIRORA.RouterCard
{
    public static class FrameRateHelper
    {
        /// <summary>
        /// There are two nibbles in a word specifying resampling or over sampling.
        /// This value is the Most Significant nibble in that pair. It contains a
        /// value defining the base frame rate.
        /// </summary>
        public const ushort ClockNibbleMask = 0xF0;

        /// <summary>
        /// This value is the Least Significant nibble in the pair defining resampling.
        /// It identifies the resampling factor as a multiple of the Most Significant nibble.
        /// </summary>
        public const ushort MultiplierNibbleMask = 0x0F;


        public static FrameRate AsFrameRate(this ushort word)
        {
            // The upper nibble selects the base rate: 0 is 44100 and 1 is 48000; any other value
            // throws.
            int clockValue = (word & ClockNibbleMask) >> 4;
            ushort baseFrameRate;
            switch (clockValue)
            {
                case 0:
                    baseFrameRate = 44100;
                    break;

                case 1:
                    baseFrameRate = 48000;
                    break;

                default:
                    throw new System.ArgumentException($"Invalid clock nibble (value {clockValue}) in word", nameof(word));
            }

            // The lower nibble must be 1, 2 or 4; for example 0x12 gives 48000 × 2 = 96000.
            int multiplierValue = word & MultiplierNibbleMask;
            switch (multiplierValue)
            {
                case 0x1:
                case 0x2:
                case 0x4:
                    // The product is at most 192000, which fits in int before the cast to
                    // FrameRate.
                    return (FrameRate)(baseFrameRate * multiplierValue);

                default:
                    throw new ArgumentException($"Invalid multiplier nibble (value {multiplierValue}) in word", nameof(word));
            }
        }
    }
}
