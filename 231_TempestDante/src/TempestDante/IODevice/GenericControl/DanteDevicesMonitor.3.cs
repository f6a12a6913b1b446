/*
 * Monitors Dante audio devices for the shared DevicesHost and reports the indices it controls
 * through IReportsAllocatedIndices. Each controller connect or disconnect first runs the base
 * handling and only then raises AllocatedIndicesChanged, so a listener that reads AllocatedIndices
 * in its handler sees ControlledIndices after the change.
 */
using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;

namespace TempestDante.IODevice.GenericControl
{
    sealed class DanteDevicesMonitor : DevicesMonitor, IReportsAllocatedIndices
    {
        public const AssignerRegularity Regularity = AssignerRegularity.DanteAudio;

        public DanteDevicesMonitor()
            : base(PRIRORA.TempestDante.IODevice.DevicesHost.Instance, Regularity)
        {
            // The new DeviceRangeIndicesMonitor receives this instance and is not stored in a
            // field here.
            new DeviceRangeIndicesMonitor(Regularity, this);
        }

        public event EventHandler AllocatedIndicesChanged;

        private void OnAllocatedIndicesChanged()
        {
            // Copying the delegate to a local before the null check means a handler removed
            // between the check and the call cannot cause a null invocation.
            var changed = AllocatedIndicesChanged;
            if( changed != null )
            {
                changed.Invoke( this, System.EventArgs.Empty );
            }
        }

        protected override void HandleControllerConnected(DeviceDriverBase deviceDriver)
        {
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
                // ToArray builds a new array, so callers get a snapshot rather than a view of
                // ControlledIndices.
                return ControlledIndices.ToArray();
            }
        }

    } // class
}
