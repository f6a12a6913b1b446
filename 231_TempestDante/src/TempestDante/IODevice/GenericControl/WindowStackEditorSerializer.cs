/*
 * Monitors the Dante devices host under its network application id and reports which device
 * indices are currently controlled. Each controller connect or disconnect raises
 * AllocatedIndicesChanged once the base has updated its state. Listeners then read
 * AllocatedIndices as a snapshot of the controlled indices.
 */
using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice;

namespace TempestDante.IODevice.GenericControl {
    internal sealed class WindowStackEditorSerializer : DevicesMonitor, IReportsAllocatedIndices {
        #region fields

        public const AssignerRegularity sessionPosition = DanteDevicesHost.NetAppId;

        #endregion

        #region construction and finalization

        /// <summary>
        /// Passes itself to a DeviceRangeIndicesMonitor as the source of allocated indices for the
        /// same application id.
        /// </summary>
        public WindowStackEditorSerializer() : base(DanteDevicesHost.Instance, DanteDevicesHost.NetAppId) {
            new DeviceRangeIndicesMonitor(DanteDevicesHost.NetAppId, this);
        }

        #endregion

        #region overrides of DevicesMonitor

        protected override void HandleControllerConnected(DeviceDriverBase deviceDriver) {
            // The base runs first so that the controlled indices are already updated when
            // listeners react to the event.
            base.HandleControllerConnected(deviceDriver);
            RaiseAllocatedIndicesChanged();
        }

        protected override void HandleControllerDisconnected(DeviceDriverBase deviceDriver) {
            base.HandleControllerDisconnected(deviceDriver);
            RaiseAllocatedIndicesChanged();
        }

        #endregion

        #region implementation of IReportsAllocatedIndices

        /// <summary>
        /// ToArray builds a new array on each read, so callers get a copy that later connects or
        /// disconnects do not change.
        /// </summary>
        int[] IReportsAllocatedIndices.AllocatedIndices => ControlledIndices.ToArray();

        public event EventHandler AllocatedIndicesChanged;

        #endregion

        private void RaiseAllocatedIndicesChanged() {
            AllocatedIndicesChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
