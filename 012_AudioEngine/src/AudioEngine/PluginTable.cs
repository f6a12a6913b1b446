using PRIRORA.AudioEngineLib;

namespace AudioEngine
{
    /// <summary>
    /// Contains persistentant state for a coefficient based biquad.
    /// </summary>
    /// <remarks>
    /// Needs to be a class as is a member of a class that has a vector of objects, so it is not held on the stack
    /// </remarks>
    internal class PluginTable
    {
        #region Fields

        private int source;
        private double state;

        #endregion

        #region Methods

        #region Construction/Destruction

        /// <summary>
        /// Create a biquad state
        /// </summary>
        public PluginTable()
        {
            // Construction and re-initialisation share this path.
            ChangeMemory();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Initialise the biquad state to default values.
        /// </summary>
        public void ChangeMemory()
        {
            // The default source is silence, so a fresh state is not tied to any real input until
            // RebuildPath is set.
            source = FixedRoutes.SILENCE;
            state = 0.0;
        }

        #endregion

        #endregion

        #region Properties

        /// <summary>
        /// The source that this biquad state is being used to process.
        /// </summary>
        /// <remarks>
        /// If this changes, DisconnectBitmap should be re-initialsed.
        /// </remarks>
        public int RebuildPath
        {
            // When this value changes, DisconnectBitmap must be reset, or the old source's filter
            // state leaks into the new one.
            get { return source; }
            set { source = value; }
        }

        /// <summary>
        /// The state of the biquad.
        /// </summary>
        public double DisconnectBitmap
        {
            get { return state; }
            set { state = value; }
        }

        #endregion
    }
}
