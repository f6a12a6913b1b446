/*
 * Keeps a function's output in step with the manufacturer-versions status of the current device
 * driver's routing device. When the device changes, it moves its handler from the old driver's
 * routing device host to the new one and re-subscribes to the current routing device's status
 * changes, and either event calls Refresh. Output is allowed only when the base allows it and a
 * latest status exists, and subclasses read that status through PrintDirectory.
 */
using System;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice.GenericControl;

namespace TempestDante.IODevice.GenericControl
{
    abstract class ConnectionSerializerDirectoryManager : DeviceStatusAssignerFunction
    {
        protected ConnectionSerializerDirectoryManager(FunctionId functionId, DisplayAs displayAs, ValueEventArgs valueEventArgs = null) 
            : base(functionId, displayAs, valueEventArgs)
        {
        }

        /// <summary>
        /// PrintDirectory returns false for a bool selector when there is no routing device or
        /// status, so output is then blocked.
        /// </summary>
        protected override bool CanGenerateOutput 
            => base.CanGenerateOutput && PrintDirectory(status => status != null);

        protected override void HandleDeviceChanged(PRIRORA.TempestDante.IODevice.DanteDeviceDriver oldDeviceDriver)
        {
            UpdateRoutingDeviceHostSubscription(oldDeviceDriver);
            UpdateRoutingDeviceSubscription();

            base.HandleDeviceChanged(oldDeviceDriver);
        }

        private void UpdateRoutingDeviceHostSubscription(PRIRORA.TempestDante.IODevice.DanteDeviceDriver oldDeviceDriver)
        {
            if (oldDeviceDriver != null)
            {
                oldDeviceDriver.DanteRoutingDeviceHost.RoutingDeviceChanged -= OnRoutingDeviceChanged;
            }

            if (this.DanteDeviceDriver != null)
            {
                this.DanteDeviceDriver.DanteRoutingDeviceHost.RoutingDeviceChanged += OnRoutingDeviceChanged;
            }
        }
        
        private void UpdateRoutingDeviceSubscription()
        {
            // Detach from the previous device before replacing the field, otherwise its status
            // changes would keep triggering Refresh.
            if (routingDevice != null)
            {
                ((TimeoutRetryDeviceStatusHandler)routingDevice.ManufacturerVersionsHandler).StatusChanged -= OnStatusChanged;
            }

            // Becomes null when there is no driver, which leaves nothing subscribed.
            routingDevice = this.DanteDeviceDriver?.DanteRoutingDeviceHost.RoutingDevice;
            
            if (routingDevice != null)
            {
                ((TimeoutRetryDeviceStatusHandler)routingDevice.ManufacturerVersionsHandler).StatusChanged += OnStatusChanged;
            }
        }

        /// <summary>
        /// Returns default(TResult) when there is no routing device or no latest status, so the
        /// selector always gets a non-null status.
        /// </summary>
        protected TResult PrintDirectory<TResult>(Func<DeviceManufacturerVersionsStatus, TResult> selector)
        {
            if (routingDevice == null)
            {
                return default(TResult);
            }
            var status = routingDevice.ManufacturerVersionsHandler.LatestStatus;
            return status==null?default(TResult):selector(status);
        }

        /// <summary>
        /// The host swapped its routing device, so rebind the status subscription before
        /// refreshing.
        /// </summary>
        private void OnRoutingDeviceChanged(object sender, EventArgs args)
        {
            UpdateRoutingDeviceSubscription();
            this.Refresh();
        }

        private void OnStatusChanged(object sender, EventArgs args)
        {
            this.Refresh();
        }

        /// <summary>
        /// Stored so the status handler can be detached when the device changes.
        /// </summary>
        private PRIRORA.DanteDotNet.Routing.RoutingDevice routingDevice;
    }
}
