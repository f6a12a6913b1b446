using System;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// A convient way of reporting progress.
    /// </summary>

    public class ProgressEventArgs : EventArgs
    {
        /// <summary>
        /// The value is not clamped, so it can fall outside the documented 0 to 100 range.
        /// </summary>
        private int _percentProgress;
        /// <summary>
        /// Initializes a new instance of the ProgressEventArgs class.
        /// </summary>
        /// <param name="percentProgress">The current progress as a percentage (between 0 and 100).</param>

        public ProgressEventArgs(int percentProgress = 0)
        {
            PercentProgress = percentProgress;
        }


        /// <summary>
        /// Gets the current progress as a percentage (between 0 and 100).
        /// </summary>
        /// <value>The current progress as a percentage.</value>

        public int PercentProgress { get { return _percentProgress; } set { _percentProgress = value; } }

    }


}
