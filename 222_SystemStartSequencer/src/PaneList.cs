namespace SystemStartSequencer
{
    /// <summary>
    /// This structure is a list of information about a pane and it's GUI.
    /// </summary>
    public struct PaneList
    {
        #region Fields

        /// <summary>
        /// Both stamps are 0 in a default instance. The setters are internal, so only this assembly
        /// assigns them.
        /// </summary>
        private long serviceStamp;
        private long _timestampGui;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the timestamp of the pane or the timestamp of its configuration.
        /// </summary>
        public long Timestamp
        {
            get
            {
                return serviceStamp;
            }

            // This is a struct, so assigning through a copy, such as an element read out of a
            // list, leaves the stored value unchanged.
            internal set
            {
                serviceStamp = value;
            }
        }

        /// <summary>
        /// Gets the timestamp of the GUI of the pane.
        /// </summary>
        public long TimestampGui
        {
            get
            {
                return _timestampGui;
            }

            internal set
            {
                _timestampGui = value;
            }
        }

        #endregion
    }
}
