using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice;

namespace TempestDante.IODevice.GenericControl
{
    /// <summary>
    /// Monitors the devices hosted in DanteDevicesHost that fall within our jurisdiction and
    /// reports the allocated device indices.
    /// </summary>
    internal sealed class DanteDevicesMonitor : DevicesMonitor, IReportsAllocatedIndices
    {
        /// <summary>
        /// Our jurisdiction for device indices that this controller supports.
        /// </summary>
        public const AssignerRegularity Jurisdiction = AssignerRegularity.DeviceRangeIndex47;

        /// <summary>
        /// Constructor.
        /// </summary>
        public DanteDevicesMonitor()
            : base(DanteDevicesHost.Instance, Jurisdiction)
        {
            // Create a device range indices monitor to keep track of the range of allocated device indices.
            new DeviceRangeIndicesMonitor(Jurisdiction, this);
        }

        /// <summary>
        /// Notify only after the base class has updated the controlled set, so listeners reading
        /// AllocatedIndices see the new state.
        /// </summary>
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

        #region IReportsAllocatedIndices

        /// <summary>
        /// Returns a snapshot copy, so callers cannot alter ControlledIndices through it.
        /// </summary>
        int[] IReportsAllocatedIndices.AllocatedIndices => ControlledIndices.ToArray();

        public event EventHandler AllocatedIndicesChanged;

        #endregion

        #region AllocatedIndicesChanged notification

        private void RaiseAllocatedIndicesChanged()
        {
            AllocatedIndicesChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}
