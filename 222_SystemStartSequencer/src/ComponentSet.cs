using PRIRORA.UtilsLib.SimpleProtocols.EventMonitor;

namespace SystemStartSequencer
{
    /// <summary>
    /// Represents a monitored System Component consisting of its timestamps when its status has changed
    /// </summary>
    public struct ComponentSet
    {
        /// <summary>
        /// Time stamp at which the Component last changed its state.
        /// </summary>
        public long Timestamp { get; internal set; }

        /// <summary>
        /// Timestamp at which the Component last sent a "GUI Update" message to show what state it's in.
        /// </summary>
        public long TimestampGui { get; internal set; }
    }
}
