/*
 * Device-status function that shows a switch-style LED that is on when the assigned Dante device
 * driver has been browsed. When the assigned device changes, it moves its HasBeenBrowsedChanged
 * subscription from the old driver to the new one. Each change calls Refresh, and RefreshDisplays
 * sends the current LED value to the displays. Builder creates instances with a
 * "DeviceHasBeenBrowsed" function id for a given regularity and index.
 */
using System;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.GenericControl;

namespace PRIRORA.TempestDante.IODevice.GenericControl
{
    /// <summary>
    /// Monitors whether the device has been browsed and provides an LED indication.
    /// The LED is lit when the device has been browsed.
    /// </summary>
    internal sealed class DeviceHasBeenBrowsedFunction : DeviceStatusAssignerFunction
    {
        /// <summary>
        /// The LED starts Off until a refresh computes the real state.
        /// </summary>
        public DeviceHasBeenBrowsedFunction(FunctionId id)
            : base(id, DisplayAs.DisplayAsSwitch, LedValueEventArgs.Off)
        {
        }

        protected override void HandleDeviceChanged(DanteDeviceDriver oldDeviceDriver)
        {
            base.HandleDeviceChanged(oldDeviceDriver);

            // Unsubscribing stops the previous driver's changes from refreshing this function
            // after reassignment.
            if (null != oldDeviceDriver)
            {
                oldDeviceDriver.HasBeenBrowsedChanged -= HandleHasBeenBrowsedChanged;
            }

            var newDeviceDriver = DanteDeviceDriver;

            if (null != newDeviceDriver)
            {
                newDeviceDriver.HasBeenBrowsedChanged += HandleHasBeenBrowsedChanged;
            }
        }

        private void HandleHasBeenBrowsedChanged(object sender, EventArgs e)
        {
            Refresh();
        }

        protected override void RefreshDisplays()
        {
            SendToDisplays(GetLedValue());
        }

        /// <summary>
        /// Gives Off both when no device is assigned and when it has not been browsed, and On only
        /// when it has been browsed.
        /// </summary>
        private LedValueEventArgs GetLedValue()
        {
            var danteDevice = DanteDeviceDriver;

            if (null == danteDevice)
                return LedValueEventArgs.Off;

            if (!danteDevice.HasBeenBrowsed)
                return LedValueEventArgs.Off;

            return LedValueEventArgs.On;
        }

        public class Builder : IBuildsDeviceControlComponent
        {
            /// <summary>
            /// Constructor.
            /// </summary>
            public Builder()
            {
            }

            IDeviceControlComponent IBuildsDeviceControlComponent.Build(AssignerRegularity regularity, int index)
            {
                return new DeviceHasBeenBrowsedFunction(
                    new FunctionId("DeviceHasBeenBrowsed", regularity, index));
            }
        }
    }
}
