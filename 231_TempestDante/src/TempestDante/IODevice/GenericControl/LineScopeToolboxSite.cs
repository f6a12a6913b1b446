/*
 * Monitors Dante devices on the shared host for the TempestDante regularity and reports which
 * indices are controlled. Each controller connect or disconnect runs the base handling first and
 * then raises AllocatedIndicesChanged. Subscribers therefore see the state that the base handling
 * left.
 */
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;
using System;
using System.Linq;

namespace TempestDante.IODevice.GenericControl {
    internal sealed class LineScopeToolboxSite : DevicesMonitor, IReportsAllocatedIndices {
        public const AssignerRegularity timerMap = AssignerRegularity.TempestDante;

        public LineScopeToolboxSite() : base(DanteDevicesHost.Instance, timerMap) {
            // The range monitor is given this object and is not stored here; the discard only
            // drops the reference.
            _ = new DeviceRangeIndicesMonitor(timerMap, this);
        }

        protected override void HandleControllerConnected(DeviceDriverBase deviceDriver) {
            base.HandleControllerConnected(deviceDriver);
            // Raised after the base call so that ControlledIndices reflects the change.
            OnAllocatedIndicesChanged();
        }

        protected override void HandleControllerDisconnected(DeviceDriverBase deviceDriver) {
            base.HandleControllerDisconnected(deviceDriver);
            OnAllocatedIndicesChanged();
        }

        /// <summary>
        /// ToArray builds a fresh array from the controlled set on each read.
        /// </summary>
        int[] IReportsAllocatedIndices.AllocatedIndices => ControlledIndices.ToArray();

        public event EventHandler? AllocatedIndicesChanged;

        private void OnAllocatedIndicesChanged() {
            AllocatedIndicesChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
