namespace AudioEngine
{
    using PRIRORA.AssignerLib;
    using PRIRORA.AudioEngineLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Metering display threshold settings.
    /// </summary>
    internal class PackageSite
    {
        /// <summary>
        /// Thresholds are in dB. No ordering between them is enforced, and all four default to 0.
        /// </summary>
        private float highAlarm;

        private float highWarning;

        private float lowWarning;

        private float lowAlarm;

        /// <summary>
        /// Initializes a new instance of the <see cref="PackageSite"/> class.
        /// </summary>
        public PackageSite()
        {
        }

        /// <summary>
        /// Gets or sets the value in dB at which to alarm for high.
        /// </summary>
        public float HighAlarm
        {
            get
            {
                return this.highAlarm;
            }

            set
            {
                this.highAlarm = value;
            }
        }

        /// <summary>
        /// Gets or sets the value in dB at which to warn for high.
        /// </summary>
        public float HighWarning
        {
            get
            {
                return this.highWarning;
            }

            set
            {
                this.highWarning = value;
            }
        }

        /// <summary>
        /// Gets or sets the value in dB at which to warn for low.
        /// </summary>
        public float LowWarning
        {
            get
            {
                return this.lowWarning;
            }

            set
            {
                this.lowWarning = value;
            }
        }

        /// <summary>
        /// Gets or sets the value in dB at which to alarm for low.
        /// </summary>
        public float LowAlarm
        {
            get
            {
                return this.lowAlarm;
            }

            set
            {
                this.lowAlarm = value;
            }
        }

        /// <summary>
        /// Returns the bargraph colour to use to represent the value supplied
        /// </summary>
        /// <param name="level">The dB value to check</param>
        /// <returns>The colour to use.</returns>
        public ReferenceQueue SelectDockingPane(float level)
        {
            // The comparisons are inclusive: a level exactly equal to a threshold takes that
            // threshold's colour. For example, with HighAlarm at 0 and HighWarning at -6, a level
            // of -6 gives YellowHigh and a level of 0 gives RedHigh.
            if (level >= this.HighAlarm)
            {
                return ReferenceQueue.RedHigh;
            }

            if (level >= this.HighWarning)
            {
                return ReferenceQueue.YellowHigh;
            }

            // With all thresholds left at 0, any level of 0 or more is RedHigh and any level below
            // 0 is BlueLow, so Green is never returned.
            if (level <= this.LowAlarm)
            {
                return ReferenceQueue.BlueLow;
            }

            if (level <= this.LowWarning)
            {
                return ReferenceQueue.YellowLow;
            }

            return ReferenceQueue.Green;
        }

        internal enum ReferenceQueue
        {
            Green,
            RedHigh,
            YellowHigh,
            YellowLow,
            BlueLow
        }
    }
}
