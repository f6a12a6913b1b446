/*
 * Drives a read-only LED that shows whether the current Dante device driver has been browsed. When
 * the assigned driver changes, the handler moves from the old driver's HasBeenBrowsedChanged event
 * to the new one's, and each event calls Refresh. RefreshDisplays sends On only when a driver
 * exists and reports HasBeenBrowsed, and Off otherwise. A nested factory exported through MEF
 * creates instances named "DeviceHasBeenBrowsed" for a given regularity and index.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.GenericControl;

namespace TempestDante.IODevice.GenericControl {
    internal sealed class DeviceHasBeenBrowsedFunction : DeviceStatusAssignerFunction {
        public DeviceHasBeenBrowsedFunction(FunctionId functionId)
            : base(functionId, DisplayAs.ReadOnlyLed, LedValueEventArgs.Off) {
        }

        protected override void HandleDeviceChanged(DanteDeviceDriver oldDeviceDriver) {
            base.HandleDeviceChanged(oldDeviceDriver);

            // Detaching from the replaced driver stops its events from refreshing this LED, and
            // avoids stacking a second handler when the same driver is assigned again.
            if (oldDeviceDriver != null) oldDeviceDriver.HasBeenBrowsedChanged -= OnHasBeenBrowsedChanged;
            DanteDeviceDriver driver = base.DanteDeviceDriver;
            if (driver != null) driver.HasBeenBrowsedChanged += OnHasBeenBrowsedChanged;
        }

        private void OnHasBeenBrowsedChanged(object sender, EventArgs e) {
            Refresh();
        }

        protected override void RefreshDisplays() {
            SendToDisplays(GetBrowsedLedValue());
        }

        private LedValueEventArgs GetBrowsedLedValue() {
            DanteDeviceDriver driver = base.DanteDeviceDriver;
            if (driver == null) return LedValueEventArgs.Off;
            if (!driver.HasBeenBrowsed) return LedValueEventArgs.Off;
            return LedValueEventArgs.On;
        }

#pragma warning disable 169
        [Export(typeof(ProcessQueueRegistryTree))]
        private class Factory : ProcessQueueRegistryTree {
            FileServiceRegistryTree ProcessQueueRegistryTree.TestStream(AssignerRegularity regularity, int index) {
                return new DeviceHasBeenBrowsedFunction(new FunctionId("DeviceHasBeenBrowsed", regularity, index));
            }
        }
#pragma warning restore 169
    }
}
