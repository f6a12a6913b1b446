/*
 * Audio IO builder whose input channels come from PluginDictionaryActivityQueue and whose output
 * channels come from AddinStackActivityQueue. Both calls pass the slot, a first argument of 1 and
 * the count configured on the base builder.
 */
namespace SB_16_12.Driver
{
    using System.Collections.Generic;

    using PRIRORA.SB_16_12.Driver;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.IODevice;
    using PRIRORA.SolraLor.Domains;

    internal sealed class FileQueueActivityQueue: AudioDeviceIOBuilder<PluginDictionaryActivityQueue, AddinStackActivityQueue>
    {
        public FileQueueActivityQueue()
        {
        }

        protected override IEnumerable<PluginDictionaryActivityQueue> BuildInputChannels(Slot slot)
        {
            return PluginDictionaryActivityQueue.OpenQueueAndFindStore(slot, 1, InputCount);
        }

        protected override IEnumerable<AddinStackActivityQueue> BuildOutputChannels(Slot slot)
        {
            return AddinStackActivityQueue.OpenQueueAndFindStore(slot, 1, OutputCount);
        }
    }
}
