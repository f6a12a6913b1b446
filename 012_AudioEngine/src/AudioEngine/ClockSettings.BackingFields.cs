/*
 * Holds six integer clock settings, each starting at -1 to mean not set, with a Has property for
 * each that compares against that sentinel. No value is checked when it is set, so assigning -1
 * makes a setting read as unset again, and any other value, negatives included, reads as set.
 */
using PRIRORA.NetworkTypes;

namespace AudioEngine {
    // Clock
    internal class ClockSettings {
        /// <summary>
        /// The fields below are set to a literal -1 that must stay equal to NotSet, or the Has
        /// properties would start out true.
        /// </summary>
        private const int NotSet = -1;
        private int clockSource = -1;
        private int clockMadiInput = -1;
        private int clockBlacklightInput = -1;
        private int clockOcpInput = -1;
        private int clockVideoFormat = -1;
        private int madiOnBlacklightInput = -1;


        public int ClockSource {
            get { return clockSource; }
            set { clockSource = value; }
        }

        public int ClockMadiInput {
            get { return clockMadiInput; }
            set { clockMadiInput = value; }
        }

        public int ClockBlacklightInput {
            get { return clockBlacklightInput; }
            set { clockBlacklightInput = value; }
        }

        public int ClockOcpInput {
            get { return clockOcpInput; }
            set { clockOcpInput = value; }
        }

        public int ClockVideoFormat {
            get { return clockVideoFormat; }
            set { clockVideoFormat = value; }
        }

        public int MadiOnBlacklightInput {
            get { return madiOnBlacklightInput; }
            set { madiOnBlacklightInput = value; }
        }

        /// <summary>
        /// For example, ClockSource = 3 makes this true, and setting it back to -1 makes it false.
        /// </summary>
        public bool HasClockSource {
            get { return (ClockSource != NotSet); }
        }

        public bool HasClockMadiInput {
            get { return (ClockMadiInput != NotSet); }
        }

        public bool HasClockBlacklightInput {
            get { return (ClockBlacklightInput != NotSet); }
        }

        public bool HasClockOcpInput {
            get { return (ClockOcpInput != NotSet); }
        }

        public bool HasClockVideoFormat {
            get { return (ClockVideoFormat != NotSet); }
        }

        public bool HasMadiOnBlacklightInput {
            get { return (MadiOnBlacklightInput != NotSet); }
        }
    }
}
