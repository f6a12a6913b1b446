/*
 * Sample-rate status whose inherited SampleRate is set through the internal CheckSelection, which
 * PageSerializer.ReplaceControl calls when the rate differs.
 */
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
    /// <summary>
    /// HC PSM sample rate
    /// </summary>
    internal class PathConverter : SampleRateStatus
    {
        public PathConverter() : base()
        { }

        internal void CheckSelection(SampleRate sampleRate)
        {
            SampleRate = sampleRate;
        }
    }
}
