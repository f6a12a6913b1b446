/*
 * Keeps a control's output in step with the manufacturer versions status of the current driver's
 * routing device. On a driver change it moves its routing-device-changed handler from the old
 * driver's routing device host to the new one, then moves its status handler to the host's current
 * routing device, and only then runs the base handling. A change of routing device or of its
 * status re-subscribes where needed and calls Refresh. Output is allowed only when the base allows
 * it and a latest status exists.
 */
using System;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.GenericControl;

namespace TempestDante.IODevice.GenericControl
{
    /// <summary>
    /// Base class for controls that use <see cref="DeviceStatusAssignerFunction"/> to determine their operation.
    /// </summary>
    internal abstract class ConnectionLoaderToolboxSite : DeviceStatusAssignerFunction
    {
        /// <summary>
        /// Routing device whose status event is currently subscribed; it is kept so the handler can
        /// be removed from exactly this instance when the device is replaced.
        /// </summary>
        private RoutingDevice _lastRoutingDevice;
        /// <inheritdoc/>
        protected ConnectionLoaderToolboxSite(FunctionId functionId, DisplayAs displayAs, ValueEventArgs initialValue = null)
            : base(functionId, displayAs, initialValue)
        {
        }

        /// <inheritdoc/>
        protected override bool CanGenerateOutput => base.CanGenerateOutput && GetFromLatestStatus(s => s != null);

        /// <inheritdoc/>
        protected override void HandleDeviceChanged(DanteDeviceDriver oldDeviceDriver)
        {
            // The driver subscriptions are moved before the routing device is read, so that base
            // handling already sees the new device and status.
            ResubscribeRoutingDeviceHost(oldDeviceDriver);
            ResubscribeRoutingDevice();
            base.HandleDeviceChanged(oldDeviceDriver);
        }

        private void ResubscribeRoutingDeviceHost(DanteDeviceDriver oldDeviceDriver)
        {
            if (oldDeviceDriver != null)
                oldDeviceDriver.DanteRoutingDeviceHost.RoutingDeviceChanged -= OnRoutingDeviceChanged;
            if (DanteDeviceDriver != null)
                DanteDeviceDriver.DanteRoutingDeviceHost.RoutingDeviceChanged += OnRoutingDeviceChanged;
        }

        private void ResubscribeRoutingDevice()
        {
            if (_lastRoutingDevice != null)
                _lastRoutingDevice.ManufacturerVersionsHandler.StatusChanged -= OnManufacturerVersionsStatusChanged;
            // Becomes null when there is no driver, which leaves nothing subscribed.
            _lastRoutingDevice = DanteDeviceDriver?.DanteRoutingDeviceHost.RoutingDevice;
            if (_lastRoutingDevice != null)
                _lastRoutingDevice.ManufacturerVersionsHandler.StatusChanged += OnManufacturerVersionsStatusChanged;
        }

        /// <summary>
        /// Retrieve an object from <see cref="DeviceStatusAssignerFunction.DanteDeviceDriver"/>'s latest status, or <see langword="default"/> if no status
        /// is available.
        /// </summary>
        /// <typeparam name="T">The type of object to retrieve.</typeparam>
        protected T GetFromLatestStatus<T>(Func<DeviceManufacturerVersionsStatus, T> selector)
        {
            // The selector only ever receives a non-null status, so the null check in
            // CanGenerateOutput yields default false when no status is available.
            if (_lastRoutingDevice == null)
                return default;
            var status = _lastRoutingDevice.ManufacturerVersionsHandler.LatestStatus;
            if (status == null)
                return default;
            return selector(status);
        }
        private void OnRoutingDeviceChanged(object sender, EventArgs e)
        {
            // The routing device is re-read before Refresh, so output is built from the new
            // device's status.
            ResubscribeRoutingDevice();
            Refresh();
        }
        private void OnManufacturerVersionsStatusChanged(object sender, EventArgs e) => Refresh();
    }
}
