/*
 * Holds four float limits and grades a single reading as normal, warning or alarm on the high or
 * low side.
 */
namespace AudioEngine
{
    class ThresholdSet
    {
        /// <summary>
        /// The numeric values do not follow severity order. For example, LowAlarm is 4 while
        /// HighAlarm is 1.
        /// </summary>
        internal enum ThresholdLevel : int
        {
            Normal = 0,
            HighAlarm = 1,
            HighWarning = 2,
            LowWarning = 3,
            LowAlarm = 4
        };

        float mHighAlarm;
        float mHighWarning;
        float mLowWarning;
        float mLowAlarm;

        public float HighAlarm
        {
            get => mHighAlarm;
            set => mHighAlarm = value;
        }

        public float HighWarning
        {
            get => mHighWarning;
            set => mHighWarning = value;
        }

        public float LowWarning
        {
            get => mLowWarning;
            set => mLowWarning = value;
        }

        public float LowAlarm
        {
            get => mLowAlarm;
            set => mLowAlarm = value;
        }

        public ThresholdSet() { }

        /// <summary>
        /// The checks run high alarm, high warning, low alarm, then low warning, and every bound is
        /// inclusive. With limits 80/70/10/5, a reading of 70 gives HighWarning, 5 gives LowAlarm
        /// and 7 gives LowWarning. All limits start at 0, so an unset set reports HighAlarm for any
        /// reading of 0 or more.
        /// </summary>
        public ThresholdLevel GetLevel(float state)
        {
            if (state >= mHighAlarm)
                return ThresholdLevel.HighAlarm;

            if (state >= mHighWarning)
                return ThresholdLevel.HighWarning;

            if (state <= mLowAlarm)
                return ThresholdLevel.LowAlarm;

            if (state <= mLowWarning)
                return ThresholdLevel.LowWarning;

            return ThresholdLevel.Normal;
        }
    }
}
