/*
 * Builds a slot's audio channels from the paired digital types. Inputs come from
 * OptionsLoaderActivityQueue with pairs starting at 1, and outputs come from
 * ControlConverterActivityQueue. Both use the InputCount and OutputCount inherited from
 * AudioDeviceIOBuilder.
 */
using System.Collections.Generic;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    sealed class ResourceTokenActivityQueue : AudioDeviceIOBuilder<OptionsLoaderActivityQueue, ControlConverterActivityQueue>
    {
        public ResourceTokenActivityQueue()
        {
   
        }

        protected override IEnumerable<OptionsLoaderActivityQueue> BuildInputChannels(Slot slot)
        {
            return OptionsLoaderActivityQueue.OpenQueueAndFindStore(slot, 1, InputCount);
        }

        protected override IEnumerable<ControlConverterActivityQueue> BuildOutputChannels(Slot slot)
        {
            return ControlConverterActivityQueue.OpenQueueAndFindStore(slot, OutputCount);
        }
    }
}
