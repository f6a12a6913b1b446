/*
 * Drives an LED that is on while the assigned Dante device driver reports it has been browsed, and
 * off otherwise, including when no driver is assigned. When the assigned driver changes, the
 * HasBeenBrowsedChanged subscription moves from the old driver to the new one. Each change event
 * calls Refresh, and RefreshDisplays sends the current LED value. A nested builder, exported
 * through MEF, creates instances from a regularity and an index.
 */
namespace TempestDante.IODevice.GenericControl
{
    using System;
    using System.ComponentModel.Composition;

    using PRIRORA.IODevice.GenericControl;
    using PRIRORA.NetworkTypes;
    using PRIRORA.TempestDante.IODevice;

    internal sealed class DeviceHasBeenBrowsedFunction : DeviceStatusAssignerFunction
    {
        #region Constructors and Destructors

        /// <summary>
        /// Passes Off to the base as the initial LED value.
        /// </summary>
        public DeviceHasBeenBrowsedFunction(FunctionId functionId)
            : base(functionId, DisplayAs.Led, LedValueEventArgs.Off)
        {
        }

        #endregion

        #region Methods

        protected override void HandleDeviceChanged(DanteDeviceDriver oldDeviceDriver)
        {
            // The base handler runs first, so this.DanteDeviceDriver already holds the new driver
            // when it is subscribed below.
            base.HandleDeviceChanged(oldDeviceDriver);
            // Unsubscribing stops a driver that is no longer assigned from refreshing this
            // function. The null checks cover the first assignment and the case where the driver
            // is cleared.
            if (oldDeviceDriver != null)
            {
                oldDeviceDriver.HasBeenBrowsedChanged -= HandleHasBeenBrowsedChanged;
            }

            var deviceDriver = this.DanteDeviceDriver;

            if (deviceDriver != null)
            {
                deviceDriver.HasBeenBrowsedChanged += HandleHasBeenBrowsedChanged;
            }
        }

        private void HandleHasBeenBrowsedChanged(
            object sender,
            EventArgs e)
        {
            this.Refresh();
        }

        protected override void RefreshDisplays()
        {
            this.SendToDisplays(this.GetLedValue());
        }

        private LedValueEventArgs GetLedValue()
        {
            var deviceDriver = this.DanteDeviceDriver;

            if (deviceDriver == null)
            {
                return LedValueEventArgs.Off;
            }

            return deviceDriver.HasBeenBrowsed ? LedValueEventArgs.On : LedValueEventArgs.Off;
        }

        #endregion

        #region Classes

        [Export(typeof(IBuildsDeviceControlComponent))]
        private class Builder : IBuildsDeviceControlComponent
        {
            #region Constructors and Destructors

            public Builder()
            {
            }

            #endregion

            #region Explicit Interface Methods

            IDeviceControlComponent IBuildsDeviceControlComponent.Build(
                AssignerRegularity regularity,
                int index)
            {
                // The name string fixes which function this is; regularity and index are passed
                // through from the caller.
                return new DeviceHasBeenBrowsedFunction(new FunctionId("DeviceHasBeenBrowsed", regularity, index, 0));
            }

            #endregion
        }

        #endregion
    }
}
