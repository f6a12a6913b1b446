/*
 * Base for functions that show values from a Dante routing device's manufacturer and versions
 * status. It follows two levels of change: the assigned driver's routing-device host, which
 * announces when its routing device is swapped, and that device's status handler, whose
 * StatusChanged event triggers Refresh. Subclasses read through ReadStatus, which yields the
 * default of the result type when no device or status is available.
 */
using System;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.GenericControl;

namespace TempestDante.IODevice.GenericControl
{
    internal abstract class ManufacturerVersionsFunction : DeviceStatusAssignerFunction
    {
        /// <summary>
        /// Device whose status events are currently subscribed; null when no driver or routing
        /// device is present.
        /// </summary>
        private RoutingDevice routingDevice;
        protected ManufacturerVersionsFunction(FunctionId functionId, DisplayAs displayAs, ValueEventArgs initialValue = null)
            : base(functionId, displayAs, initialValue)
        {
        }
        protected override bool CanGenerateOutput
        {
            get
            {
                if (base.CanGenerateOutput)
                    return ReadStatus(status => status != null);
                return false;
            }
        }
        protected override void HandleDeviceChanged(DanteDeviceDriver oldDeviceDriver)
        {
            SubscribeRoutingDeviceChanged(oldDeviceDriver);
            // Both steps run before the base handler, so any status read during base handling
            // already uses the new driver's routing device.
            AttachRoutingDevice();
            base.HandleDeviceChanged(oldDeviceDriver);
        }
        private void SubscribeRoutingDeviceChanged(DanteDeviceDriver oldDeviceDriver)
        {
            if (oldDeviceDriver != null)
                oldDeviceDriver.DanteRoutingDeviceHost.RoutingDeviceChanged -= OnRoutingDeviceChanged;
            if (DanteDeviceDriver == null)
                return;
            DanteDeviceDriver.DanteRoutingDeviceHost.RoutingDeviceChanged += OnRoutingDeviceChanged;
        }
        private void AttachRoutingDevice()
        {
            // Unsubscribing the previous device before replacing it prevents duplicate handlers
            // and refreshes from a device no longer in use.
            if (routingDevice != null)
                routingDevice.ManufacturerVersionsHandler.StatusChanged -= OnManufacturerVersionsStatusChanged;
            routingDevice = DanteDeviceDriver != null ? DanteDeviceDriver.DanteRoutingDeviceHost.RoutingDevice : null;
            if (routingDevice == null)
                return;
            routingDevice.ManufacturerVersionsHandler.StatusChanged += OnManufacturerVersionsStatusChanged;
        }
        protected TResult ReadStatus<TResult>(Func<DeviceManufacturerVersionsStatus, TResult> selector)
        {
            if (routingDevice == null)
                return default(TResult);
            DeviceManufacturerVersionsStatus latestStatus = routingDevice.ManufacturerVersionsHandler.LatestStatus;
            if (latestStatus == null)
                return default(TResult);
            return selector(latestStatus);
        }
        private void OnRoutingDeviceChanged(object sender, EventArgs e)
        {
            // Reattaching before Refresh makes the refresh read the newly announced device.
            AttachRoutingDevice();
            Refresh();
        }
        private void OnManufacturerVersionsStatusChanged(object sender, EventArgs e)
        {
            Refresh();
        }
    }
}
