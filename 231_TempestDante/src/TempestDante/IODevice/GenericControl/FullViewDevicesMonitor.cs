/*
 * Tracks devices for the FullView regularity and reports which indices it currently controls. The
 * base class does the device handling. Each override calls it first and then raises
 * AllocatedIndicesChanged, so listeners that read AllocatedIndices in response see the updated
 * set. The class is exported as a server bootstrap component and built by MEF from the two
 * imported services.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using System.Linq;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.SolraLor;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib.Composition;

namespace TempestDante.IODevice.GenericControl
{
    [Export(typeof (IServerBootstrapComponent))]
    sealed class FullViewDevicesMonitor : DevicesMonitor, IReportsAllocatedIndices, IServerBootstrapComponent
    {
        public const AssignerRegularity Regularity = AssignerRegularity.FullView;

        [ImportingConstructor]
        public FullViewDevicesMonitor(DeviceControlResources resources, DevicesHost devicesHost)
            : base(resources, devicesHost, AssignerRegularity.FullView)
        {
            // A range-indices monitor is given this instance, and it is not kept in a field here.
            new DeviceRangeIndicesMonitor(AssignerRegularity.FullView, this);
        }

        protected override void HandleControllerConnected(DeviceDriverBase deviceDriver)
        {
            base.HandleControllerConnected(deviceDriver);
            RaiseAllocatedIndicesChanged();
        }

        protected override void HandleControllerDisconnected(DeviceDriverBase deviceDriver)
        {
            base.HandleControllerDisconnected(deviceDriver);
            RaiseAllocatedIndicesChanged();
        }

        /// <summary>
        /// ToArray builds a new array on every read, so callers get a snapshot and cannot change
        /// ControlledIndices through it.
        /// </summary>
        int[] IReportsAllocatedIndices.AllocatedIndices => ControlledIndices.ToArray();

        public event EventHandler AllocatedIndicesChanged;

        private void RaiseAllocatedIndicesChanged()
        {
            // The local copy keeps a handler removed between the check and the call from causing a
            // null dereference.
            var handler = AllocatedIndicesChanged;
            handler?.Invoke(this, EventArgs.Empty);
        }
    }
}
