/*
 * Holds one lazily created instance that, once given the device range assigner, listens for
 * devices integrated into the Dante host. For each integrated Dante driver that exposes a
 * clear-all-attention parameter, it looks up the controller for the driver's host index and then
 * the parameter's controller. If that controller's function is a BoolGenericFunction, it registers
 * the function with GlobalClearAllAttentionLedsFunction.
 */
using System;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;

namespace TempestDante.IODevice.GenericControl
{
    internal class ToolbarTypeDirectoryManager
    {
        private MethodInfoDirectoryManager deviceRangeAssigner;
        private ToolbarTypeDirectoryManager()
        {

        }

        /// <summary>
        /// Lazy in its default mode creates the instance once, even when it is first accessed from
        /// several threads.
        /// </summary>
        private static readonly Lazy<ToolbarTypeDirectoryManager> instance
            = new Lazy<ToolbarTypeDirectoryManager>(() => new ToolbarTypeDirectoryManager());

        public static ToolbarTypeDirectoryManager ConnectToolbox
            => instance.Value;

        internal void SortStore(MethodInfoDirectoryManager assigner)
        {
            // SortStore may be called only once, because a second call fails this assertion while
            // the field is already set.
            PriroraAssert.Assert(this.deviceRangeAssigner == null);

            this.deviceRangeAssigner = assigner;
            // The handler is attached only after the field is set, so every integration event sees
            // the assigner passed here.
            DanteDevicesHost.Instance.HostedDevices.HostedDeviceIntegrated
                += HandleHostedDeviceIntegrated;
        }

        private void HandleHostedDeviceIntegrated(object sender, DeviceEventArgs args)
        {

            // Drivers of any other type are ignored.
            if (args.DeviceDriver is DanteDeviceDriver danteDriver)
            {
                DeviceParameter clearParameter 
                    = danteDriver.GetClearAllAttentionDeviceParameter();

                if (clearParameter != null)
                {
                    // If any step of this chain is null, or the function is of another type,
                    // registration is skipped without error.
                    if (this.deviceRangeAssigner.GetDeviceControllerForHostingIndex(danteDriver.IndexOnHost)
                            ?.GetParameterControllerForParameter(clearParameter.NetParameter)
                            ?.GenericFunction 
                        is PRIRORA.GenericFunctionLib.BoolGenericFunction clearFunction)
                    {
                        GlobalClearAllAttentionLedsFunction.Instance.RegisterAttentionLedsClearingFunction(clearFunction);
                    }
                }
            }
        }
    }
}
