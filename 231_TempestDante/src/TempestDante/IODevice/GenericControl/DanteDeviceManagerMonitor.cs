/*
 * Reports the device indices controlled under the DanteDeviceManager regularity and raises
 * AllocatedIndicesChanged after each controller connect or disconnect. The constructor hands this
 * instance, as the indices reporter, to a DeviceRangeIndicesMonitor for the same regularity.
 */
using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice;

namespace TempestDante.IODevice.GenericControl
{
    internal sealed class DanteDeviceManagerMonitor : DevicesMonitor, IReportsAllocatedIndices
    {
        public const AssignerRegularity Index = AssignerRegularity.DanteDeviceManager;

        public DanteDeviceManagerMonitor()
            : base(DevicesHost.Instance, DanteDeviceManagerMonitor.Index)
        {
            new DeviceRangeIndicesMonitor(DanteDeviceManagerMonitor.Index, this);
        }

        protected override void HandleControllerConnected(DeviceDriverBase deviceDriver)
        {
            // The base handler runs first, so listeners that read AllocatedIndices on the event
            // see the state it leaves.
            base.HandleControllerConnected(deviceDriver);
            OnAllocatedIndicesChanged();
        }
        protected override void HandleControllerDisconnected(DeviceDriverBase deviceDriver)
        {
            base.HandleControllerDisconnected(deviceDriver);
            OnAllocatedIndicesChanged();
        }
        int[] IReportsAllocatedIndices.AllocatedIndices
        {
            get
            {
                // ToArray copies, so callers get a snapshot that later connects or disconnects do
                // not alter.
                return ControlledIndices.ToArray();
            }
        }
        public event EventHandler AllocatedIndicesChanged;
        private void OnAllocatedIndicesChanged()
        {
            // Copying the delegate to a local first means an unsubscribe between the null check
            // and the call cannot leave a null to invoke.
            EventHandler allocatedIndicesChanged = AllocatedIndicesChanged;
            if (allocatedIndicesChanged == null)
                return;
            allocatedIndicesChanged(this, EventArgs.Empty);
        }
    }
}
