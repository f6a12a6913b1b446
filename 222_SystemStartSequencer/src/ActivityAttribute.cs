namespace SystemStartSequencer {
    /// <summary>
    /// Holds a pair of timestamps.
    /// </summary>
    public struct ActivityAttribute {
        /// <summary>
        /// Gets the timestamp.
        /// </summary>
        /// <value>The timestamp.</value>
        public long Timestamp { get; internal set; }
        /// <summary>
        /// Gets the timestamp GUI.
        /// </summary>
        /// <value>The timestamp GUI.</value>
        public long TimestampGui { get; internal set; }
    }
}
