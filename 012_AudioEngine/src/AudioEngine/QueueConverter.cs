/*
 * Holds six integer clock settings that each start at -1, meaning no setting. Six read-only flags
 * each report whether one setting now holds another value. The flags pair with the settings in
 * declaration order: DisposeStream checks ClockSource, and so on, down to InsertEmulator, which
 * checks MadiOnBlacklightInput.
 */
namespace AudioEngine
{
    internal class QueueConverter
    {
        #region Private Fields

        /// <summary>
        /// Sentinel for "not set". Any other value, including other negatives such as -2, makes the
        /// matching flag true, and assigning -1 back makes it false again.
        /// </summary>
        private const int noSettingsValue = -1;
        private int clockSource = noSettingsValue;
        private int clockMadiInput = noSettingsValue;
        private int clockBlacklightInput = noSettingsValue;
        private int clockOcpInput = noSettingsValue;
        private int clockVideoFormat = noSettingsValue;
        private int madiOnBlacklightInput = noSettingsValue;

        #endregion

        #region Constructors

        public QueueConverter()
        {
        }

        #endregion

        #region Properties

        public int ClockSource
        {
            get
            {
                return clockSource;
            }
            // The setters accept any value without checks. The flags read the current value on
            // every call, so they always match the latest assignment.
            set
            {
                clockSource = value;
            }
        }

        public int ClockMadiInput
        {
            get
            {
                return clockMadiInput;
            }
            set
            {
                clockMadiInput = value;
            }
        }

        public int ClockBlacklightInput
        {
            get
            {
                return clockBlacklightInput;
            }
            set
            {
                clockBlacklightInput = value;
            }
        }

        public int ClockOcpInput
        {
            get
            {
                return clockOcpInput;
            }
            set
            {
                clockOcpInput = value;
            }
        }

        public int ClockVideoFormat
        {
            get
            {
                return clockVideoFormat;
            }
            set
            {
                clockVideoFormat = value;
            }
        }

        public int MadiOnBlacklightInput
        {
            get
            {
                return madiOnBlacklightInput;
            }
            set
            {
                madiOnBlacklightInput = value;
            }
        }

        /// <summary>
        /// Checks ClockSource only; setting any of the input fields leaves this flag unchanged.
        /// </summary>
        public bool DisposeStream
        {
            get
            {
                return ClockSource != noSettingsValue;
            }
        }

        /// <summary>
        /// Checks ClockMadiInput, independently of whether a clock source has been set.
        /// </summary>
        public bool BatchBuildEmulator
        {
            get
            {
                return ClockMadiInput != noSettingsValue;
            }
        }

        /// <summary>
        /// Checks ClockBlacklightInput.
        /// </summary>
        public bool DeployCommand
        {
            get
            {
                return ClockBlacklightInput != noSettingsValue;
            }
        }

        /// <summary>
        /// Checks ClockOcpInput.
        /// </summary>
        public bool ReplacePage
        {
            get
            {
                return ClockOcpInput != noSettingsValue;
            }
        }

        /// <summary>
        /// Checks ClockVideoFormat.
        /// </summary>
        public bool UpdateStub
        {
            get
            {
                return ClockVideoFormat != noSettingsValue;
            }
        }

        /// <summary>
        /// Checks MadiOnBlacklightInput, not ClockBlacklightInput.
        /// </summary>
        public bool InsertEmulator
        {
            get
            {
                return MadiOnBlacklightInput != noSettingsValue;
            }
        }

        #endregion
    }
}
