/*
 * Monitors the Dante devices hosted by DanteDevicesHost.Instance for the namesMap regularity and
 * reports the indices it controls. Each controller connect or disconnect goes to the base handler
 * first. It is then announced through AllocatedIndicesChanged, so listeners can read the indices
 * again.
 */
using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.IODevice.Parameter;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.GenericFunctionLib;

namespace TempestDante.IODevice.GenericControl
{
    internal sealed class MethodInfoDirectoryManager
                : DevicesMonitor,
                  IReportsAllocatedIndices
    {
        public const AssignerRegularity namesMap
            = AssignerRegularity.A;

        public MethodInfoDirectoryManager() :
            base(DanteDevicesHost.Instance, namesMap)
        {
            // The monitor receives this instance and namesMap, and no reference to it is kept
            // here.
            new DeviceRangeIndicesMonitor(namesMap, this);
        }

        protected override
            void HandleControllerConnected(DeviceDriverBase deviceDriver)
        {
            base.HandleControllerConnected(deviceDriver);
            // Raised after the base handler, so listeners reading AllocatedIndices see the state
            // the base has updated.
            RaiseAllocatedIndicesChanged();
        }

        protected override void HandleControllerDisconnected(DeviceDriverBase deviceDriver)
        {
            base.HandleControllerDisconnected(deviceDriver);
            RaiseAllocatedIndicesChanged();
        }

        /// <summary>
        /// ToArray builds a new array on each read, so callers get a snapshot they may keep or
        /// modify.
        /// </summary>
        int[] IReportsAllocatedIndices.AllocatedIndices
            => base.ControlledIndices.ToArray();

        public event EventHandler AllocatedIndicesChanged;

        /// <summary>
        /// With no subscribers, the null-conditional call does nothing.
        /// </summary>
        private void RaiseAllocatedIndicesChanged()
            => AllocatedIndicesChanged?.Invoke(this, EventArgs.Empty);
    }
}
