using PRIRORA.Blacklight;

namespace Blacklight.GenericControl
{
    /// <summary>
    /// Provides functions for the control of a Blacklight connector.
    /// </summary>
    internal class QueueEventArgs : DialogStream
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="QueueEventArgs" /> class.
        /// </summary>
        /// <param name="parentLine">The parent line.</param>
        public QueueEventArgs(SecondaryBlacklightPortDriver parentLine) : base(parentLine)
        {
        }

        #endregion
    }
}
