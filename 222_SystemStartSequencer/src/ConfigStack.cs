namespace SystemStartSequencer
{
    /// <summary>
    /// Struct that holds a guest app's last received timestamp & when that timestamp was received
    /// </summary>
    public struct ConfigStack
    {
        // Time when that ping was received in UtcTicks
        private long pingReceivedTicks;

        // Last received ping timestamp UtcTicks
        private long guiFrameTicks;

        /// <summary>
        /// Gets the time when ping is received by the VM
        /// </summary>
        public long Timestamp
        {
            get
            {
                return this.pingReceivedTicks;
            }

            internal set
            {
                this.pingReceivedTicks = value;
            }
        }

        /// <summary>
        /// Gets the time of the last guest GUI frame
        /// </summary>
        public long TimestampGui
        {
            get
            {
                return this.guiFrameTicks;
            }

            internal set
            {
                this.guiFrameTicks = value;
            }
        }
    }
}
