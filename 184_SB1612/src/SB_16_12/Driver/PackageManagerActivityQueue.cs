/*
 * Audio IO builder pairing LineTypeActivityQueue inputs with AddinStackActivityQueue outputs. Each
 * is opened for the slot with a first argument of 1 and the base builder's input or output count.
 */
namespace SB_16_12.Driver
{
    using System.Collections.Generic;

    using PRIRORA.SB_16_12.Driver;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.TempestDante.IODevice.Construction;

    internal sealed class PackageManagerActivityQueue: AudioDeviceIOBuilder<LineTypeActivityQueue, AddinStackActivityQueue>
    {
        public PackageManagerActivityQueue()
        {
        }

        protected override IEnumerable<LineTypeActivityQueue> BuildInputChannels(Slot slot)
        {
            return LineTypeActivityQueue.OpenQueueAndFindStore(slot, 1, base.InputCount);
        }

        protected override IEnumerable<AddinStackActivityQueue> BuildOutputChannels(Slot slot)
        {
            return AddinStackActivityQueue.OpenQueueAndFindStore(slot, 1, base.OutputCount);
        }
    }
}
