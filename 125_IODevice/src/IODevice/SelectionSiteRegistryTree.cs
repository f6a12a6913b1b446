/*
 * Event argument that carries one sample-rate value, fixed at construction and read back through
 * TestStream.
 */
#region imported namespaces
using PRIRORA.NetworkTypes;
using System; 
#endregion

namespace PRIRORA.IODevice {
    public class SelectionSiteRegistryTree : EventArgs {
        private readonly SampleRate sampleRate;


        public SelectionSiteRegistryTree(SampleRate sampleRate) {
            this.sampleRate = sampleRate;
        }

        public SampleRate TestStream { get { return sampleRate; } }
    }
}
