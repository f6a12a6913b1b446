namespace SystemStartSequencer
{
    /// <summary>
    ///  Syncronization timestamps.
    /// </summary>
    public struct RegistryList
    {
        /// <summary>
        /// The global timestamp.
        /// </summary>
        public long Timestamp { get; internal set; }

        /// <summary>
        /// The GUI timestamp.
        /// </summary>
        public long TimestampGui { get; internal set; }
    }
}
