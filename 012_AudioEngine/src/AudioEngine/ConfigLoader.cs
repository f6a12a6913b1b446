/*
 * SampleRateStatus subclass whose only addition lets code in this assembly overwrite the inherited
 * SampleRate, as BookmarkTree.CheckDatabase does when a new rate arrives.
 */
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
    internal class ConfigLoader : SampleRateStatus
    {
        #region Constructor

        public ConfigLoader() : base()
        {
        }

        #endregion // Constructor

        #region Internal Methods

        internal void CopyConnection(SampleRate sampleRate)
        {
            SampleRate = sampleRate;
        }

        #endregion // Internal Methods
    }
}
