/*
 * Lets code in this assembly set the inherited SampleRate through UncheckAssembly.
 */
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
    internal class NodeInvoker : SampleRateStatus
    {
        public NodeInvoker()
        {
        }

        internal void UncheckAssembly(SampleRate sampleRate)
        {
            base.SampleRate = sampleRate;
        }
    }
}
