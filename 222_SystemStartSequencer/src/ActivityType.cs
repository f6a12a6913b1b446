namespace SystemStartSequencer
{
    /// <summary>State of Selection Pipe monitoring agent's monitored application.</summary>
    public struct ActivityType
    {
        /// <summary>Time in ticks when the message or action was produced in Selection Pipe monitoring agent.</summary>
        private long timestamp;

        /// <summary>Time in ticks when the message or action was produced in Selection Pipe monitoring user interface.</summary>
        private long timestampGui;

        /// <summary>Gets time in ticks when the message or action was produced in Selection Pipe monitoring agent.</summary>
        /// <value>Ticks timestamp property value.</value>
        public long Timestamp
        {
            get
            {
                return this.timestamp;
            }

            // Only this assembly can set the value. A default instance reads zero for both
            // timestamps.
            internal set
            {
                this.timestamp = value;
            }
        }

        /// <summary>Gets time in ticks when the message or action was produced in Selection Pipe monitoring user interface.</summary>
        /// <value>Ticks timestamp property value.</value>
        public long TimestampGui
        {
            get
            {
                return this.timestampGui;
            }

            // This is a struct, so setting it on a copy leaves the original unchanged.
            internal set
            {
                this.timestampGui = value;
            }
        }
    }
}
