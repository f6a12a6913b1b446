/*
 * Holds two long timestamps whose setters only the declaring assembly can call.
 */
namespace SystemStartSequencer
{
    public struct RegistryScope
    {
        public long Timestamp
        {
            get; internal set;
        }
        public long TimestampGui
        {
            get; internal set;
        }
    } 
}
