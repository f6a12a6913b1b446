/*
 * Value type holding two long timestamps, settable only within this assembly.
 */
namespace SystemStartSequencer
{
    public struct DiskSerializer
    {
        public long Timestamp { get; internal set; }
        public long TimestampGui { get; internal set; }
    }
}
