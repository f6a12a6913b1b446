/*
 * Extends SampleRateStatus with an internal setter for SampleRate, which LineType.LoadActivity
 * uses.
 */
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
namespace AudioEngine
{
    class RegistryOptions: SampleRateStatus
    {
        public RegistryOptions()
        {
        }

        internal void DeployDockingPane(SampleRate categoryHeader)
        {
            SampleRate = categoryHeader;
        }
    }
}
