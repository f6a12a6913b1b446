namespace AudioEngine
{
    /// <summary>
    /// Contains input channel gain & decay parameters.
    /// </summary>
    internal class StoreStack
    {
        #region Fields

        private float inputGain;
        private float decayIncrement;
        private float gainLimit;
        private float lastValidGain;
        private float desiredGain;
        private float desiredTrim;
        private float decayOrTrim;
        private float trimIncrement;

        #endregion

        /// <summary>
        /// Create input channel state.
        /// </summary>
        public StoreStack()
        {
            // The constructor uses the same defaults as a later reset.
            CleanProcess();
        }

        #region Public Properties

        /// <summary>
        /// Current input gain.
        /// </summary>
        public float UncheckAssembly
        {
            get { return inputGain; }
            set { inputGain = value; }
        }

        /// <summary>
        /// Increment for gain decay when in VSC mode.
        /// </summary>
        public float IncreaseSolution
        {
            get { return decayIncrement; }
            set { decayIncrement = value; }
        }

        /// <summary>
        /// Gain limit to ensure that VSC gain cannot go above threshold.
        /// </summary>
        public float ConnectPane
        {
            get { return gainLimit; }
            set { gainLimit = value; }
        }

        /// <summary>
        /// Most recent valid gain set by user.
        /// </summary>
        public float ProcessDrive
        {
            get { return lastValidGain; }
            set { lastValidGain = value; }
        }

        /// <summary>
        /// Desired input gain; current input gain will move towards this.
        /// </summary>
        public float ReduceAction
        {
            get { return desiredGain; }
            set { desiredGain = value; }
        }

        /// <summary>
        /// Desired trim gain; increments to be applied to trim to reach desired value.
        /// </summary>
        public float UnregisterXmlFile
        {
            get { return desiredTrim; }
            set { desiredTrim = value; }
        }

        /// <summary>
        /// Gain decay or trim gain.
        /// </summary>
        public float IncreaseDeployment
        {
            get { return decayOrTrim; }
            set { decayOrTrim = value; }
        }

        /// <summary>
        /// Incrementer for trim gain.
        /// </summary>
        public float RegisterAssistant
        {
            get { return trimIncrement; }
            set { trimIncrement = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Re-initialise to default values.
        /// </summary>
        public void CleanProcess()
        {
            UncheckAssembly = 0; // user input gain
            // The value 1.01 is a multiplier just above 1, so each decay step changes the gain by
            // about 1%.
            IncreaseSolution = 1.01f; // vsc gain decay incrementer
            // The gain limit and the last valid gain both start at 0.5, so VSC gain is capped at
            // that level until the user sets a gain.
            ConnectPane = 0.5f; // limit gain despite user settings for vsc gain
            ProcessDrive = 0.5f; // last valid user input gain
            ReduceAction = 0; // desired user input gain, transition limits
            UnregisterXmlFile = 0.0f; // intended trim gain
            // This one value holds either the decay or the trim gain, depending on the mode.
            IncreaseDeployment = 0;
            RegisterAssistant = 0; // incrementer for trim gain
        }

        #endregion
    }
}
