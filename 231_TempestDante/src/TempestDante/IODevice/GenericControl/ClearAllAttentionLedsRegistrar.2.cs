/*
 * Singleton that, once attached to a devices monitor, registers each integrated Dante device's
 * boolean clear-attention function with GlobalClearAllAttentionLedsFunction. For every device that
 * the DanteDevicesHost reports as integrated, the handler finds the driver's clear-all-attention
 * parameter. It then finds the matching parameter controller through the monitor's device
 * controller for the driver's host index. It registers only if that controller's generic function
 * is a BoolGenericFunction; any missing link ends the handling without a message.
 */
using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;

namespace TempestDante.IODevice.GenericControl
{
    internal class ClearAllAttentionLedsRegistrar
    {
        private static readonly Lazy<ClearAllAttentionLedsRegistrar> instance = new Lazy<ClearAllAttentionLedsRegistrar>(() => new ClearAllAttentionLedsRegistrar());
        private DanteDevicesMonitor devicesMonitor;

        private ClearAllAttentionLedsRegistrar()
        {
        }

        public static ClearAllAttentionLedsRegistrar Instance => instance.Value;

        internal void Attach(DanteDevicesMonitor devicesMonitor)
        {
            // Attach may be called only once. The event is subscribed after the field is set, so
            // the handler never sees a null monitor.
            PriroraAssert.Assert(null == this.devicesMonitor);
            this.devicesMonitor = devicesMonitor;

            DanteDevicesHost.Instance.HostedDevices.HostedDeviceIntegrated += HandleHostedDeviceIntegrated;
        }

        private void HandleHostedDeviceIntegrated(object sender, DeviceEventArgs e)
        {
            if (!(e.DeviceDriver is DanteDeviceDriver deviceDriver))
                return;

            var clearAllAttentionDeviceParameter = deviceDriver.GetClearAllAttentionDeviceParameter();

            if (clearAllAttentionDeviceParameter == null)
                return;

            // Yields null when the monitor has no controller for this host index or no controller
            // for the parameter.
            var parameter = devicesMonitor.GetDeviceControllerForHostingIndex(deviceDriver.IndexOnHost)?.GetParameterControllerForParameter(clearAllAttentionDeviceParameter.NetParameter);

            if (!(parameter?.GenericFunction is BoolGenericFunction clearAttentionLedsFunction))
                return;

            GlobalClearAllAttentionLedsFunction.Instance.RegisterAttentionLedsClearingFunction(clearAttentionLedsFunction);
        }
    }
}
