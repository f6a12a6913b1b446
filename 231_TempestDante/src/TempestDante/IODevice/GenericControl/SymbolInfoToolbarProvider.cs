/*
 * Tracks the manufacturer-versions status of the routing device behind the current Dante device
 * driver, keeping event subscriptions current and refreshing when the routing device or its status
 * changes. On a driver change, the routing-host subscription moves from the old driver to the new
 * one. The routing device and its status subscription are then rewired. Output is allowed only
 * when the base allows it and a latest status exists.
 */
using SolteRen.ConMon;
using PRIRORA.NetworkTypes;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.GenericControl;
using System;
using System.Windows.Forms;

namespace TempestDante.IODevice.GenericControl
{
    abstract class SymbolInfoToolbarProvider: DeviceStatusAssignerFunction
    {
        /// <summary>
        /// Routing device whose status handler is currently subscribed; null when there is no
        /// driver or no routing device.
        /// </summary>
        RoutingDevice routingDevice;

        protected SymbolInfoToolbarProvider(FunctionId functionId, DisplayAs displayAs, ValueEventArgs valueArgs = null)
            : base(functionId, displayAs, valueArgs)
        {
        }

        protected override bool CanGenerateOutput
        {
            get
            {
                var canGenerate = base.CanGenerateOutput;
                if (false == canGenerate) return false;
                return ChangeDriveAndReplacePage(e => null != e);
            }
        }

        protected override void HandleDeviceChanged(DanteDeviceDriver oldDeviceDriver)
        {
            UpdateRoutingHostSubscription(oldDeviceDriver);
            UpdateRoutingDevice();
            base.HandleDeviceChanged(oldDeviceDriver);
        }

        private void UpdateRoutingHostSubscription(DanteDeviceDriver oldDeviceDriver)
        {
            if (null != oldDeviceDriver)
                oldDeviceDriver.DanteRoutingDeviceHost.RoutingDeviceChanged -= OnRoutingDeviceChanged;
            if (null != DanteDeviceDriver)
                DanteDeviceDriver.DanteRoutingDeviceHost.RoutingDeviceChanged += OnRoutingDeviceChanged;
        }

        private void UpdateRoutingDevice()
        {
            // Unsubscribes from the previous device first so a replaced device no longer triggers
            // Refresh.
            if(null != routingDevice)
                ((TimeoutRetryDeviceStatusHandler)routingDevice.ManufacturerVersionsHandler).StatusChanged -= OnManufacturerVersionsStatusChanged;
            routingDevice = DanteDeviceDriver?.DanteRoutingDeviceHost.RoutingDevice;
            if (null != routingDevice)
                ((TimeoutRetryDeviceStatusHandler)routingDevice.ManufacturerVersionsHandler).StatusChanged += OnManufacturerVersionsStatusChanged;
        }

        /// <summary>
        /// Returns default(TResult) when there is no routing device or no latest status; otherwise
        /// applies e to the status. For example, with e =&gt; null != e both missing cases yield
        /// false.
        /// </summary>
        protected TResult ChangeDriveAndReplacePage<TResult>(Func<DeviceManufacturerVersionsStatus, TResult> e)
        {
            if (null == routingDevice) return default(TResult);
            var status = routingDevice.ManufacturerVersionsHandler.LatestStatus;
            if (null == status) return default(TResult);
            return e(status);
        }

        private void OnRoutingDeviceChanged(object sender, EventArgs args)
        {
            // The routing device is re-fetched before Refresh so the refresh reads the new
            // device's status.
            UpdateRoutingDevice();
            Refresh();
        }

        private void OnManufacturerVersionsStatusChanged(object sender, EventArgs args) => Refresh();
    }
}
