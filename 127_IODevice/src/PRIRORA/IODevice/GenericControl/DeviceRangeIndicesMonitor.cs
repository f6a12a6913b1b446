/*
 * Republishes the allocated indices reported by an IReportsAllocatedIndices source. The
 * constructor subscribes to the source's change event. Each event then publishes the source's
 * current AllocatedIndices through an AllocatedIndicesFunction built for the device regularity.
 * Nothing is published before the first change event.
 */
using System;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;

namespace PRIRORA.IODevice.GenericControl
{
    public class DeviceRangeIndicesMonitor
    {
        private readonly AllocatedIndicesFunction _argsCreator;
        private readonly IReportsAllocatedIndices _workerEmulator;

        public DeviceRangeIndicesMonitor(AssignerRegularity deviceRegularity,
            IReportsAllocatedIndices indexAllocations)
        {
            _argsCreator = new AllocatedIndicesFunction(deviceRegularity);
            _workerEmulator = indexAllocations;
            _workerEmulator.AllocatedIndicesChanged += WorkerEmulator_AllocatedIndicesChanged;
        }

        private void WorkerEmulator_AllocatedIndicesChanged(object sender, EventArgs e)
        {
            _argsCreator.Publish(_workerEmulator.AllocatedIndices);
        }
    }
}
