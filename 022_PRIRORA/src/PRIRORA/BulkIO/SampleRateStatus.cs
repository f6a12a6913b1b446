using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.BulkIO
{
    /// <summary>
    /// Immutable carrier for the new sample rate passed with SampleRateChanged.
    /// </summary>
    public class SampleRateEventArgs : EventArgs
    {readonly SampleRate sampleRate; public SampleRateEventArgs(SampleRate sampleRate){this.sampleRate=sampleRate;}public SampleRate SampleRate{get{return sampleRate;}}}
    /// <summary>
    /// Class that contains shared sampling rate information between Gateway I/O and SCN-MADI cards.
    /// </summary>
    public class SampleRateStatus
    {
        /// <summary>
        /// Setting the same value again is ignored, so the event fires only on an actual change.
        /// </summary>
        SampleRate sampleRate;public SampleRate SampleRate{get{return sampleRate;}protected set{if(sampleRate==value){return;}
                sampleRate=value;OnSampleRateChanged(new SampleRateEventArgs(sampleRate));}}
        /// <summary>
        /// Event to fire when sample rate changes.
        /// </summary>
        public event EventHandler<SampleRateEventArgs> SampleRateChanged; public SampleRateStatus()
        {}
        /// <summary>
        /// The handler is copied to a local first so a concurrent unsubscribe cannot null it
        /// between the check and the call.
        /// </summary>
        private void OnSampleRateChanged(SampleRateEventArgs e){EventHandler<SampleRateEventArgs> handler = SampleRateChanged; if (handler != null) {handler(this, e);}}
    }
}
