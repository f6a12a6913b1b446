/*
 * Holds two long timestamps that only this assembly can set.
 */
namespace SystemStartSequencer
{
    public struct AssemblySite
    {
        #region properties

        public long Timestamp { get; internal set; }

        public long TimestampGui { get; internal set; }

        #endregion
    }
}
