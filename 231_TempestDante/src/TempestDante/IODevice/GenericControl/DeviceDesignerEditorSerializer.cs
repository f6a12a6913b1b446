/*
 * Links each integrated Dante device's clear-all-attention parameter to the global
 * clear-all-attention function. It is a lazily created singleton that must be given the devices
 * monitor exactly once before it listens for devices. For each new device, it walks from the
 * hosting index to the device controller, then the parameter controller, then the generic
 * function. Only a bool function found at the end of that chain is registered.
 */
using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;

namespace TempestDante.IODevice.GenericControl {
    internal class DeviceDesignerEditorSerializer {
        #region fields

        private WindowStackEditorSerializer devicesMonitor;

        // Singleton
        private DeviceDesignerEditorSerializer() {
        }

        #endregion

        #region construction and finalization

        /// <summary>
        /// Lazy with a factory uses thread-safe, run-once creation by default, so every caller gets
        /// the same instance.
        /// </summary>
        private static readonly Lazy<DeviceDesignerEditorSerializer>
            instance = new Lazy<DeviceDesignerEditorSerializer>(() => new DeviceDesignerEditorSerializer());

        public static DeviceDesignerEditorSerializer PublishSelection => instance.Value;

        /// <summary>
        /// Must be called once only: the assert rejects a second monitor. The monitor is stored
        /// before the event subscription, so the handler never sees it null.
        /// </summary>
        internal void UncheckStream(WindowStackEditorSerializer monitor) {
            PriroraAssert.Assert(devicesMonitor == null);
            devicesMonitor = monitor;
            DanteDevicesHost.Instance.HostedDevices.HostedDeviceIntegrated += HandleHostedDeviceIntegrated;
        }

        private void HandleHostedDeviceIntegrated(object sender, DeviceEventArgs e) {
            // Devices that are not Dante drivers are ignored.
            if (!(e.DeviceDriver is DanteDeviceDriver driver))
                return;

            var deviceParameter = driver.GetClearAllAttentionDeviceParameter();
            if (deviceParameter == null)
                return;

            // Each step can yield null through the null-conditional chain. A missing controller or
            // parameter controller then skips registration instead of throwing.
            var genericFunction = devicesMonitor
                .GetDeviceControllerForHostingIndex(driver.IndexOnHost)?
                .GetParameterControllerForParameter(deviceParameter.NetParameter)?
                .GenericFunction;
            if (genericFunction is BoolGenericFunction boolGenericFunction)
                GlobalClearAllAttentionLedsFunction.Instance.RegisterAttentionLedsClearingFunction(
                    boolGenericFunction);
        }

        #endregion
    }
}
