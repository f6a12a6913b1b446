namespace AudioEngine
{
    /// <summary>
    /// Classifies a level against four thresholds. All four default to zero until they are set.
    /// </summary>
    internal class OutlineManager
    {
        private float highAlarm;
        private float highWarning;
        private float lowWarning;
        private float lowAlarm;

        /// <summary>
        /// Initialises a new instance of the <see cref="OutlineManager"/> class.
        /// </summary>
        public OutlineManager()
        {
        }

        /// <summary>
        /// The different levels.
        /// </summary>
        internal enum PartitionScope
        {
            /// <summary>
            /// Within levels.
            /// </summary>
            WithinLevels,

            /// <summary>
            /// Over high alarm.
            /// </summary>
            OverHighAlarm,

            /// <summary>
            /// Over high warning.
            /// </summary>
            OverHighWarning,

            /// <summary>
            /// Under low warning.
            /// </summary>
            UnderLowWarning,

            /// <summary>
            /// Under low alarm.
            /// </summary>
            UnderLowAlarm
        }

        /// <summary>
        /// Gets or sets threshold for high alarm.
        /// </summary>
        /// <value>Threshold.</value>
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
        /// Gets or sets threshold for high warning.
        /// </summary>
        /// <value>Threshold.</value>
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
        /// Gets or sets threshold for low warning.
        /// </summary>
        /// <value>Threshold.</value>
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
        /// Gets or sets threshold for low alarm.
        /// </summary>
        /// <value>Threshold.</value>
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
        /// Gets where the given level lies relative to the alarm and warning thresholds.
        /// </summary>
        /// <param name="level">The level.</param>
        /// <returns>Enum.</returns>
        public OutlineManager.PartitionScope DisconnectBitmap(float level)
        {
            // High checks run before low ones, so overlapping thresholds resolve upward. With
            // every threshold at zero, any level of 0 or more is OverHighAlarm and any negative
            // level is UnderLowAlarm.
            if (level >= this.HighAlarm)
            {
                return OutlineManager.PartitionScope.OverHighAlarm;
            }

            // A level that reaches HighWarning but stays below HighAlarm lands here. For example,
            // with HighWarning 80 and HighAlarm 90, a level of 85 returns OverHighWarning.
            if (level >= this.HighWarning)
            {
                return OutlineManager.PartitionScope.OverHighWarning;
            }

            // The comparisons are inclusive, so a level exactly equal to a threshold counts as
            // crossing it. A NaN level fails every comparison and returns WithinLevels.
            if (level <= this.LowAlarm)
            {
                return OutlineManager.PartitionScope.UnderLowAlarm;
            }

            if (level <= this.LowWarning)
            {
                return OutlineManager.PartitionScope.UnderLowWarning;
            }

            return OutlineManager.PartitionScope.WithinLevels;
        }
    }
}
