namespace AudioEngine
{
    /// <summary>
    /// Index constants for a version and status data table; each value is a position, not a message
    /// number.
    /// </summary>
    internal class NetworkResolver
    {
        /// <summary>
        /// Product variant.
        /// </summary>
        public const int productVariant = 0;

        /// <summary>
        /// Company ID.
        /// </summary>
        public const int productCompanyID = 1;

        /// <summary>
        /// Timestamp of build.
        /// </summary>
        public const int timestamp = 2;

        /// <summary>
        /// Hardware version.
        /// </summary>
        public const int hardwareVersion = 3;

        /// <summary>
        /// Hardware sub version.
        /// </summary>
        public const int hardwareSubVersion = 4;

        /// <summary>
        /// FPGA version.
        /// </summary>
        public const int fpgaVersion = 5;

        /// <summary>
        /// FPGA sub version.
        /// </summary>
        public const int fpgaSubVersion = 6;

        /// <summary>
        /// SW version.
        /// </summary>
        public const int swVersion = 7;

        /// <summary>
        /// SW sub version.
        /// </summary>
        public const int swSubVersion = 8;

        /// <summary>
        /// Slot 9 is not assigned a meaning here but keeps the indices after it in place.
        /// </summary>
        public const int reserved = 9;

        /// <summary>
        /// Pitch.
        /// </summary>
        public const int lineToken = 10;

        /// <summary>
        /// Stop button depressed.
        /// </summary>
        public const int variableList = 11;

        /// <summary>
        /// Rewind button depressed.
        /// </summary>
        public const int previousPropStore = 12;

        /// <summary>
        /// Fast forward button depressed.
        /// </summary>
        public const int firstCancel = 13;

        /// <summary>
        /// Previous button depressed.
        /// </summary>
        public const int lastCaption = 14;

        /// <summary>
        /// Next button depressed.
        /// </summary>
        public const int activePropStore = 15;

        /// <summary>
        /// Time code monitoring & subrate beat.
        /// </summary>
        public const int keywords = 16;

        /// <summary>
        /// Time code locked.
        /// </summary>
        public const int namesPosition = 17;

        /// <summary>
        /// Time code local.
        /// </summary>
        public const int timerSet = 18;

        /// <summary>
        /// Time code fault.
        /// </summary>
        public const int outputToken = 19;

        /// <summary>
        /// Number of MIDI ports.
        /// </summary>
        public const int timerList = 20;

        /// <summary>
        /// GPS locked.
        /// </summary>
        public const int nameDisposed = 21;

        /// <summary>
        /// Holdover event.
        /// </summary>
        public const int dataCount = 22;

        /// <summary>
        /// Number of TCS Tributaries.
        /// </summary>
        public const int cancelInitialized = 23;

        /// <summary>
        /// Memory PCIe link speed.
        /// </summary>
        public const int messageCount = 24;

        /// <summary>
        /// Memory PCIe link width.
        /// </summary>
        public const int cancelLength = 25;

        /// <summary>
        /// Memory size.
        /// </summary>
        public const int namesHandle = 26;

        /// <summary>
        /// Slots 27 to 32 have no description but keep later indices stable.
        /// </summary>
        public const int logInitialized = 27;

        public const int firstCategory = 28;

        public const int firstKeywords = 29;

        public const int uriSet = 30;

        public const int cancelHandle = 31;

        public const int lineList = 32;

        /// <summary>
        /// The output connection number internal to the AudioEngine this zone refers to. (0-based)
        /// </summary>
        public const int container = 33;

        /// <summary>
        /// The input connection number internal to the AudioEngine this zone refers to. (0-base)
        /// </summary>
        public const int nextMessage = 34;

        /// <summary>
        /// The output zone number. (1-Based)
        /// </summary>
        public const int previousManager = 35;

        /// <summary>
        /// The input zone number. (1-Based)
        /// </summary>
        public const int firstUrl = 36;

        /// <summary>
        /// String number used to lockup the level. (0-Based)
        /// </summary>
        public const int pathID = 37;

        public const int lineCount = 38;

        /// <summary>
        /// Hardware interlock delay.
        /// </summary>
        public const int userDataMap = 39;

        /// <summary>
        /// Mix verification type - fast or thorough.
        /// </summary>
        public const int variableLength = 40;

        /// <summary>
        /// Report on limit check outcomes.
        /// </summary>
        public const int parentOptions = 41;

        /// <summary>
        /// Aux output levels.
        /// </summary>
        public const int parentData = 42;

        /// <summary>
        /// Nominal level of -14dBFS in output suite.
        /// </summary>
        public const int pathToken = 43;

        /// <summary>
        /// Slots 44 and 45 are the last indices; nothing here gives them a meaning.
        /// </summary>
        public const int urlMap = 44;

        public const int outputHeader = 45;
    }
}
