namespace AudioEngine
{
    /// <summary>
    /// Class which defines required Blacklight port indexes
    /// </summary>
    internal class FunctionList
    {
        /// <summary>
        /// Sentinel for an unset port index. Every field starts at this value, so each flag below
        /// reads false until its index is assigned.
        /// </summary>
        private const int NotSet = -1;

        /// <summary>
        /// Each index stays at NotSet (-1) until assigned. Setting one back to -1 makes its
        /// matching flag false again.
        /// </summary>
        private int clockSource = -1;

        private int clockMadiInput = -1;

        private int clockBlacklightInput = -1;

        private int clockOcpInput = -1;

        private int clockVideoFormat = -1;

        private int madiOnBlacklightInput = -1;

        /// <summary>
        /// Constructor
        /// </summary>
        public FunctionList()
        {
        }

        /// <summary>
        /// The Blacklight port Id number of the clock source
        /// </summary>
        public int ClockSource
        {
            get => clockSource;
            set => clockSource = value;
        }

        /// <summary>
        /// The Blacklight port Id number of the selected MADI input
        /// </summary>
        public int ClockMadiInput
        {
            get { return clockMadiInput; }
            set { clockMadiInput = value; }
        }

        /// <summary>
        /// The Blacklight port Id of the associate Blacklight device to the current clock source
        /// </summary>
        public int ClockBlacklightInput
        {
            get => clockBlacklightInput;
            set => clockBlacklightInput = value;
        }

        /// <summary>
        /// The Blacklight port Id of the selected OCP card
        /// </summary>
        public int ClockOcpInput
        {
            get => clockOcpInput;
            set => clockOcpInput = value;
        }

        /// <summary>
        /// The Blacklight port id of the Avodite OCP or SDI card
        /// </summary>
        public int ClockVideoFormat
        {
            get => clockVideoFormat;
            set => clockVideoFormat = value;
        }

        /// <summary>
        /// The Blacklight port id of the surfaced MADI device's Blacklight device
        /// </summary>
        public int MadiOnBlacklightInput
        {
            get => madiOnBlacklightInput;
            set => madiOnBlacklightInput = value;
        }

        /// <summary>
        /// True if required connection information for the clock source is available
        /// </summary>
        public bool DetachPackage => ClockSource != NotSet;

        /// <summary>
        /// True when clock source is MADI and information can be displayed
        /// </summary>
        public bool ShowSymbol => ClockMadiInput != NotSet;

        /// <summary>
        /// True when Blacklight device is the system clock source and information can be displayed
        /// </summary>
        public bool DeployMenu => ClockBlacklightInput != NotSet;

        /// <summary>
        /// True when an OCP card is user selected as the clock source and information can be displayed
        /// </summary>
        public bool PublishPartition => ClockOcpInput != NotSet;

        /// <summary>
        /// True when an Avodite OCP or SDI card is user selected as the preferred clock source and information can be displayed
        /// </summary>
        public bool RemoveTeltanex => ClockVideoFormat != NotSet;

        /// <summary>
        /// True when information is available for a surfaced MADI device and can be displayed
        /// </summary>
        public bool UncheckQueue => MadiOnBlacklightInput != NotSet;

    }
}
