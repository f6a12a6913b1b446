namespace AudioEngine
{
    /// <summary>
    /// Contains pan parameters for a single output channel.
    /// </summary>
    internal class ContextStack
    {
        #region Fields

        private double leftGain;
        private double rightGain;
        private double leftDelay;
        private double rightDelay;
        private double quadrant;

        #endregion

        /// <summary>
        /// Create pan parameter struct
        /// </summary>
        public ContextStack()
        {
            // The constructor and reset share one path, so a new object already holds the default
            // values.
            DisposeFunction();
        }

        #region Public Methods

        /// <summary>
        /// Reset to defaults.
        /// </summary>
        public void DisposeFunction()
        {
            A = 0.0;
            B = 0.0;
            C = 0.0;
            D = 0.0;
            // The default E value is 1.0 and every other value is 0, so a fresh object has zero
            // gain and zero delay.
            E = 1.0;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gain to be applied to left channel.
        /// </summary>
        public double A
        {
            get { return leftGain; }
            set { leftGain = value; }
        }

        /// <summary>
        /// Gain to be applied to right channel.
        /// </summary>
        public double B
        {
            get { return rightGain; }
            set { rightGain = value; }
        }

        /// <summary>
        /// Delay to be applied to left channel (in ms).
        /// </summary>
        public double C
        {
            get { return leftDelay; }
            set { leftDelay = value; }
        }

        /// <summary>
        /// Delay to be applied to right channel (in ms).
        /// </summary>
        public double D
        {
            get { return rightDelay; }
            set { rightDelay = value; }
        }

        /// <summary>
        /// Pan wave phase quadrant.
        /// </summary>
        public double E
        {
            get { return quadrant; }
            set { quadrant = value; }
        }



        #endregion
    }
}
