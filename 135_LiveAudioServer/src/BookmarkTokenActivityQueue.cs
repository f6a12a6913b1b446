namespace LiveAudioServer
{
    /// <summary>
    /// Holding class until we know what parameters are required for a home-brew gain structure.
    /// </summary>
    internal class BookmarkTokenActivityQueue
    {
        #region Gain

        /// <summary>
        /// Stays null until FreeCondition is first called.
        /// </summary>
        private int? recorderNumber;

        /// <summary>
        /// Gets a value indicating whether both the recorder number and the rehearse mode state are known.
        /// </summary>
        public bool BuildAssistant => RecorderNumber.HasValue && RehearseModeState.HasValue;

        /// <summary>
        /// Sets the recorder number and returns whether the rehearse mode state is known.
        /// </summary>
        public bool FreeCondition(int number)
        {
            RecorderNumber = number;
            return RehearseModeState.HasValue;
        }

        /// <summary>
        /// Gets the recorder number.
        /// </summary>
        public int? RecorderNumber
        {
            get
            {
                return recorderNumber;
            }

            private set
            {
                recorderNumber = value;
            }
        }

        #endregion

        #region RehearseMode

        private bool? rehearseModeState;

        /// <summary>
        /// Sets the rehearse mode state and returns whether the recorder number is known.
        /// </summary>
        public bool ConnectEmulator(bool state)
        {
            RehearseModeState = state;
            return RecorderNumber.HasValue;
        }

        public bool? RehearseModeState
        {
            get
            {
                return rehearseModeState;
            }

            private set
            {
                rehearseModeState = value;
            }
        }

        #endregion
    }
}
