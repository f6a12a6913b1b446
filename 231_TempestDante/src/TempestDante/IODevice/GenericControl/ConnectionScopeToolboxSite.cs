/*
 * Drives an LED display that shows whether the currently attached Dante device driver has been
 * browsed. A nested builder creates one per index with the "DeviceHasBeenBrowsed" id. When the
 * driver changes, the handler moves the HasBeenBrowsedChanged subscription from the old driver to
 * the new one, and each such event calls Refresh. RefreshDisplays then sends On or Off.
 */
using PRIRORA.IODevice.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.GenericControl;

namespace TempestDante.IODevice.GenericControl {
    internal sealed class ConnectionScopeToolboxSite : DeviceStatusAssignerFunction {
        /// <summary>
        /// Builder used to create one instance per regularity and index, always with sub-index 0.
        /// </summary>
        public class NetworkDesignerToolboxSite : IBuildsDeviceControlComponent {
            IDeviceControlComponent IBuildsDeviceControlComponent.Build(AssignerRegularity regularity, int index) {
                return new ConnectionScopeToolboxSite(new FunctionId("DeviceHasBeenBrowsed", regularity, index, 0));
            }
        }

        public ConnectionScopeToolboxSite(FunctionId functionId)
            : base(functionId, DisplayAs.LaunchBrowser, LedValueEventArgs.Off) {}

        protected override void HandleDeviceChanged(DanteDeviceDriver? oldDeviceDriver) {
            // The base handling runs first, so DanteDeviceDriver below already returns the new
            // driver.
            base.HandleDeviceChanged(oldDeviceDriver);

            // Unsubscribing keeps a swapped-out driver from refreshing this function and from
            // holding a reference to its handler.
            if (oldDeviceDriver != null) {
                oldDeviceDriver.HasBeenBrowsedChanged -= OnHasBeenBrowsedChanged;
            }

            DanteDeviceDriver? driver = DanteDeviceDriver;
            // With no new driver there is no subscription, and the display falls back to Off.
            if (driver != null) {
                driver.HasBeenBrowsedChanged += OnHasBeenBrowsedChanged;
            }
        }

        private void OnHasBeenBrowsedChanged(object? sender, System.EventArgs e) {
            Refresh();
        }

        protected override void RefreshDisplays() {
            SendToDisplays(GetHasBeenBrowsedValue());
        }

        /// <summary>
        /// Gives Off when no driver is attached or the driver is not browsed, and On only for an
        /// attached, browsed driver.
        /// </summary>
        private LedValueEventArgs GetHasBeenBrowsedValue() {
            DanteDeviceDriver driver = DanteDeviceDriver;
            return driver == null ? LedValueEventArgs.Off : driver.HasBeenBrowsed ? LedValueEventArgs.On : LedValueEventArgs.Off;
        }
    }
}
