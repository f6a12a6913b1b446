/*
 * Integer constants give each named setting a fixed index from 0 to 42. Nothing here reads or
 * writes a setting; the class only maps names to positions.
 */
namespace AudioEngine
{
    internal class DatabaseStream
    {
        public const int GAIN = 0;
        public const int MUTE = 1;
        public const int SOLO = 2;
        public const int PHASE = 3;
        /// <summary>
        /// EQ indices are grouped by property rather than by band. Band n has its gain at 4+n,
        /// frequency at 7+n, min drive range at 10+n, Q at 13+n and type at 16+n, so band 2's Q is
        /// 15.
        /// </summary>
        public const int EQ_BAND_0_GAIN = 4;
        public const int EQ_BAND_1_GAIN = 5;
        public const int EQ_BAND_2_GAIN = 6;
        public const int EQ_BAND_0_FREQ = 7;
        public const int EQ_BAND_1_FREQ = 8;
        public const int EQ_BAND_2_FREQ = 9;
        public const int EQ_BAND_0_MIN_DRIVE_RANGE = 10;
        public const int EQ_BAND_1_MIN_DRIVE_RANGE = 11;
        public const int EQ_BAND_2_MIN_DRIVE_RANGE = 12;
        public const int EQ_BAND_0_Q = 13;
        public const int EQ_BAND_1_Q = 14;
        public const int EQ_BAND_2_Q = 15;
        public const int EQ_BAND_0_TYPE = 16;
        public const int EQ_BAND_1_TYPE = 17;
        public const int EQ_BAND_2_TYPE = 18;
        public const int SMOOTH_EQ_GAINS_ON = 19;
        public const int SMOOTHING_FREQ_MS = 20;

        public const int ON_OFFSET = 21;
        public const int MATCH_OFFSET = 22;
        public const int MATCH_RAMP_OFFSET = 23;

        /// <summary>
        /// The per-band on flags follow the same scheme, at 24+n.
        /// </summary>
        public const int EQ_BAND_0_ON = 24;
        public const int EQ_BAND_1_ON = 25;
        public const int EQ_BAND_2_ON = 26;

        public const int SOFT_CLIP_ON = 27;
        public const int SOFT_CLIP_COEFF = 28;

        public const int PEAK_COMPENSATION_ON = 29;
        public const int PEAK_TARGET_LEVEL_OFFSET = 30;
        public const int RMS_TARGET_LEVEL_OFFSET = 31;
        public const int COMPENSATION_GAIN_OFFSET = 32;

        /// <summary>
        /// REQUIRED_MEMORY_SIZE is 33, one more than the highest index before it (32), so it counts
        /// indices 0 through 32. The indices from 34 to 42 fall outside that count.
        /// </summary>
        public const int REQUIRED_MEMORY_SIZE = 33;

        public const int OFFSET_34 = 34;
        public const int OFFSET_35 = 35;
        public const int OFFSET_36 = 36;
        public const int OFFSET_37 = 37;
        public const int OFFSET_38 = 38;
        public const int OFFSET_39 = 39;

        public const int RMS_OFFSET = 40;
        public const int MAX_RMS_OFFSET = 41;

        public const int OFFSET_42 = 42;
    }
}
