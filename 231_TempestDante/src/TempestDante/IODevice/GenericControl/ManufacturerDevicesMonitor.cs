/*
 * Monitors devices for the manufacturer regularity and reports which indices it controls. It is
 * exported through MEF as a server bootstrap component and passes the imported resources and host
 * to DevicesMonitor. On every controller connect or disconnect it raises AllocatedIndicesChanged
 * after the base handling. Listeners then read AllocatedIndices, which copies ControlledIndices
 * into a new array.
 */
namespace TempestDante.IODevice.GenericControl
{
    using System;
    using System.ComponentModel.Composition;
    using System.Linq;

    using PRIRORA.IODevice;
    using PRIRORA.IODevice.GenericControl;
    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.UtilsLib.Composition;

    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class ManufacturerDevicesMonitor : DevicesMonitor, IReportsAllocatedIndices, IServerBootstrapComponent
    {
        #region Constants

        public const AssignerRegularity ManufacturerRegularity = AssignerRegularity.Manufacturer;

        #endregion

        #region Constructors and Destructors

        [ImportingConstructor]
        public ManufacturerDevicesMonitor(
            DeviceControlResources resources,
            DevicesHost devicesHost)
            : base(resources, devicesHost, ManufacturerRegularity)
        {
            // The DeviceRangeIndicesMonitor created here receives this instance and the same
            // regularity. This class keeps no reference to it.
            new DeviceRangeIndicesMonitor(ManufacturerRegularity, this);
        }

        #endregion

        #region Methods

        protected override void HandleControllerConnected(DeviceDriverBase deviceDriver)
        {
            base.HandleControllerConnected(deviceDriver);
            // The event is raised after the base call, so the base handling has finished before
            // listeners read the indices.
            this.RaiseAllocatedIndicesChanged();
        }

        protected override void HandleControllerDisconnected(DeviceDriverBase deviceDriver)
        {
            base.HandleControllerDisconnected(deviceDriver);
            this.RaiseAllocatedIndicesChanged();
        }

        #endregion

        #region Explicit Interface Properties

        int[] IReportsAllocatedIndices.AllocatedIndices
        {
            get
            {
                // Each read returns a new array, so a caller that changes it does not touch
                // ControlledIndices.
                return this.ControlledIndices.ToArray();
            }
        }

        #endregion

        #region Public Events

        public event EventHandler AllocatedIndicesChanged;

        #endregion

        #region Methods

        private void RaiseAllocatedIndicesChanged()
        {
            // Copying the delegate to a local means an unsubscribe on another thread between the
            // null check and the call cannot cause a null dereference.
            var handler = this.AllocatedIndicesChanged;

            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion
    }
}
