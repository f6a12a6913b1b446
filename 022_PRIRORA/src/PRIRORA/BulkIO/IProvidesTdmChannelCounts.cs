using PRIRORA.SolraLor;

namespace PRIRORA.BulkIO
{
    /// <summary>
    /// Provides an interface by which channel counts for various signals/rates can be
    /// determined.
    /// </summary>
    public interface IProvidesTdmChannelCounts
    {
        /// <summary>
        /// Gets the channel count.
        /// </summary>
        /// <param name="sampleRateHz">Sample rate</param>
        /// <param name="signal"><see cref="Signals"/></param>
        /// <returns>The current channel count</returns>
        int GetChannelCount(int sampleRateHz, Signals signal);
    }
}
