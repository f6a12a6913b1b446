using PRIRORA.DanteDotNet.Routing;
using PRIRORA.NetworkTypes;
using SolteRen.ConMon;
using System;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.GenericControl;

namespace TempestDante.IODevice.GenericControl
{
    /// <summary>
    /// Base for status functions that depend on the manufacturer versions status of the device's routing device
    /// </summary>
    internal abstract class FormAttributeActivityService : DeviceStatusAssignerFunction
    {
        private RoutingDevice routingDevice;

        protected FormAttributeActivityService(FunctionId functionId, DisplayAs displayAs, ValueEventArgs valueEventArgs = null)
            : base(functionId, displayAs, valueEventArgs) { }

        /// <summary>
        /// Output is only possible while a manufacturer versions status is available
        /// </summary>
        protected override bool CanGenerateOutput
        {
            get
            {
                // False while there is no routing device or no status, because FromLatestStatus
                // then returns default(bool).
                return base.CanGenerateOutput &&
                    FromLatestStatus(status => status != null);
            }
        }

        /// <summary>
        /// Moves the subscriptions from the old device driver to the current one
        /// </summary>
        protected override void HandleDeviceChanged(PRIRORA.TempestDante.IODevice.DanteDeviceDriver oldDeviceDriver)
        {
            SubscribeRoutingDeviceChanged(oldDeviceDriver);
            AttachRoutingDevice();
            // Base handling runs last, so anything it does already sees the new routing device and
            // its status.
            base.HandleDeviceChanged(oldDeviceDriver);
        }

        private void SubscribeRoutingDeviceChanged(DanteDeviceDriver oldDeviceDriver)
        {
            // The old driver is null on first assignment.
            if(oldDeviceDriver != null)
                oldDeviceDriver.DanteRoutingDeviceHost.RoutingDeviceChanged -= OnRoutingDeviceChanged;
            if (DanteDeviceDriver != null)
                DanteDeviceDriver.DanteRoutingDeviceHost.RoutingDeviceChanged += OnRoutingDeviceChanged;
        }

        /// <summary>
        /// Tracks the current routing device and its status changes
        /// </summary>
        private void AttachRoutingDevice()
        {
            // Unhook the previous routing device first, so its status changes no longer trigger
            // Refresh and reattaching the same device never subscribes twice.
            if (routingDevice != null)
                routingDevice.ManufacturerVersionsHandler.LatestStatusChanged -= OnLatestStatusChanged;
            // A null driver clears the tracked device, so FromLatestStatus returns the default
            // value.
            routingDevice = DanteDeviceDriver?.DanteRoutingDeviceHost.RoutingDevice;
            if (routingDevice != null)
                routingDevice.ManufacturerVersionsHandler.LatestStatusChanged += OnLatestStatusChanged;
        }

        /// <summary>
        /// Applies the selector to the latest manufacturer versions status
        /// </summary>
        /// <remarks>
        /// Returns the default value when there is no routing device or no status
        /// </remarks>
        protected T FromLatestStatus<T>(Func<DeviceManufacturerVersionsStatus, T> selector)
        {
            if (routingDevice == null)
                return default(T);
            DeviceManufacturerVersionsStatus status = routingDevice.ManufacturerVersionsHandler.LatestStatus;
            return (status == null) ? default(T) : selector(status);
        }

        private void OnRoutingDeviceChanged(object sender, EventArgs e)
        {
            // Reattach before refreshing, so the refresh reads the new device's status.
            AttachRoutingDevice();
            Refresh();
        }

        private void OnLatestStatusChanged(object sender, EventArgs e)
        {
            Refresh();
        }
    }
}
