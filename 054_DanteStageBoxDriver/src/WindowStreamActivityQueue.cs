/*
 * Builder for a device's audio channels: inputs of the collection type numbered from 1 up to the
 * input count, which are the channels the gain sweep drives, and outputs built from the slot and
 * output count.
 */
using System.Collections.Generic;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.DanteStageBox.Driver
{
    internal sealed class WindowStreamActivityQueue : AudioDeviceIOBuilder<DiskCollectionActivityQueue, ImageTokenActivityQueue>
    {
        protected override IEnumerable<DiskCollectionActivityQueue> BuildInputChannels(Slot slot)
        {
            return DiskCollectionActivityQueue.OpenQueueAndFindStore(slot, 1, base.InputCount);
        }

        protected override IEnumerable<ImageTokenActivityQueue> BuildOutputChannels(Slot slot)
        {
            return ImageTokenActivityQueue.OpenQueueAndFindStore(slot, base.OutputCount);
        }
    }
}
