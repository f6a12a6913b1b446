using PRIRORA.GenericFunctionLib;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;
using System;

namespace TempestDante.IODevice.GenericControl {
    /// <summary>
    /// Takes care of finding, and connecting to a <see cref="ClearAllAttentionLedsFunction"/>'s ParameterController on a DanteDevice driver that <em>stores</em> attention leds (instead of on the module itself). <br />
    /// This is used to make sure that the GlobalClearAllAttentionLedsFunction is able to clear attention LEDS stored by a 'controller' rather than the module itself.
    /// </summary>
    internal class DirectoryEventArgsToolboxSite {
        private LineScopeToolboxSite devicesMonitor;

        private DirectoryEventArgsToolboxSite() { }

        /// <summary>
        /// Must be called once only; the assert rejects a second monitor. The handler is attached
        /// here, so devices integrated before this call are never registered.
        /// </summary>
        internal void FreeCondition(LineScopeToolboxSite danteDevicesMonitor) {
            PriroraAssert.Assert(devicesMonitor == null);
            devicesMonitor = danteDevicesMonitor;
            DanteDevicesHost.Instance.HostedDevices.HostedDeviceIntegrated += OnHostedDeviceIntegrated;
        }

        private void OnHostedDeviceIntegrated(object sender, DeviceEventArgs e) {
            // Only Dante drivers expose a clear-all-attention parameter; other drivers are
            // ignored.
            if (e.DeviceDriver is DanteDeviceDriver driver) {
                DeviceParameter? clearAttentionLedsParam = driver.GetClearAllAttentionDeviceParameter();
                if (clearAttentionLedsParam != null) {
                    // Either lookup can yield null when no controller exists yet for this hosting
                    // index, in which case nothing is registered.
                    ParameterController? clearAttentionLedsParamController = devicesMonitor.GetDeviceControllerForHostingIndex(driver.IndexOnHost)?.
                        GetParameterControllerForParameter(clearAttentionLedsParam.NetParameter);
                    if (clearAttentionLedsParamController?.GenericFunction is BoolGenericFunction clearAttentionLedsFunction) {
                        GlobalClearAllAttentionLedsFunction.Instance.RegisterAttentionLedsClearingFunction(clearAttentionLedsFunction);
                    }
                }
            }
        }

        /// <summary>
        /// Lazy gives one shared instance, created on first access in a thread-safe way.
        /// </summary>
        public static DirectoryEventArgsToolboxSite BuildAssistant => instance.Value;

        private static readonly Lazy<DirectoryEventArgsToolboxSite> instance = new Lazy<DirectoryEventArgsToolboxSite>(() => new DirectoryEventArgsToolboxSite());
    }
}
