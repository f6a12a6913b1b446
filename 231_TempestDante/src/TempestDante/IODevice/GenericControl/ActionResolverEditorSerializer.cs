/*
 * Drives a binary LED that is on only when a Dante device driver is assigned and that driver
 * reports it has been browsed. Otherwise the LED is off. When the assigned driver changes, the
 * HasBeenBrowsedChanged subscription moves from the old driver to the new one. Each time that flag
 * changes, a refresh recomputes the LED value. The nested builder creates instances under the
 * function id "DeviceHasBeenBrowsed" for a given regularity and index.
 */
using System;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.GenericControl;
using PRIRORA.UtilsLib;

namespace TempestDante.IODevice.GenericControl {
    internal sealed class ActionResolverEditorSerializer : DeviceStatusAssignerFunction {
        public ActionResolverEditorSerializer(FunctionId functionId) : base(functionId, DisplayAs.BinaryLed,
            LedValueEventArgs.Off) {
        }

        protected override void HandleDeviceChanged(DanteDeviceDriver oldDeviceDriver) {
            // The base runs first, so DanteDeviceDriver already returns the new driver when it is
            // read below.
            base.HandleDeviceChanged(oldDeviceDriver);
            // Detaching from the old driver stops its browse-state changes from refreshing this
            // LED after the device has been replaced.
            if (oldDeviceDriver != null)
                oldDeviceDriver.HasBeenBrowsedChanged -= HandleHasBeenBrowsedChanged;
            var newDeviceDriver = DanteDeviceDriver;
            if (newDeviceDriver != null)
                newDeviceDriver.HasBeenBrowsedChanged += HandleHasBeenBrowsedChanged;
        }

        /// <summary>
        /// Any change of the browse flag triggers a refresh of the displays.
        /// </summary>
        private void HandleHasBeenBrowsedChanged(object sender, EventArgs e) {
            Refresh();
        }

        protected override void RefreshDisplays() {
            SendToDisplays(GetLedValue());
        }

        /// <summary>
        /// Yields Off for both a missing driver and a driver not yet browsed, so the LED is only On
        /// when a driver exists and HasBeenBrowsed is true.
        /// </summary>
        private LedValueEventArgs GetLedValue() {
            var driver = DanteDeviceDriver;
            if (driver == null)
                return LedValueEventArgs.Off;
            if (!driver.HasBeenBrowsed)
                return LedValueEventArgs.Off;
            return LedValueEventArgs.On;
        }

        public class EmulatorContextEditorSerializer : IBuildsDeviceControlComponent {
            #region IBuildsDeviceControlComponent members

            IDeviceControlComponent IBuildsDeviceControlComponent.Build(AssignerRegularity regularity,
                int index) {
                return new ActionResolverEditorSerializer(new FunctionId("DeviceHasBeenBrowsed", regularity,
                    index));
            }

            #endregion
        }
    }
}
