using PRIRORA.NetworkTypes;

using PRIRORA.IODevice;

namespace AudioEngine
{
        /// <summary>
        /// The sample rate status object which is maintained for each Blacklight device in a rank.
        /// </summary>
        internal class ComponentCollection : SampleRateStatus
        {
            public ComponentCollection() { }

            /// <summary>
            /// The only setter used for the inherited SampleRate, so that sample-rate updates go
            /// through this class.
            /// </summary>
            internal void ShowSymbol(SampleRate sampleRate)
            {
                SampleRate = sampleRate;
            }
        }
}
