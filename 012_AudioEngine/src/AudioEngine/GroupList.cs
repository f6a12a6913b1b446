namespace AudioEngine
{
    using System;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// This interface must be implemented in order to use XPOPerformanceReport.
    /// </summary>
    public interface GroupList
    {
        #region events
        /// <summary>
        ///  Occurs when the Display Meter Graphs button is pressed.
        /// </summary>
        event EventHandler currentKeywords;
        #endregion events

        #region Properties
        /// <summary>
        /// Gets a sample rate value that contains the current sample rate.
        /// </summary>
        SampleRate ToggleTextFile
        {
            // The value is read-only. It is the sample rate currently in use.
            get;
        }
        #endregion Properties
    }
}
