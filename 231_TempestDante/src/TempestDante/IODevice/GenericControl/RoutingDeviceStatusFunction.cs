/*
 * Base for device status functions whose output comes from a routing device's manufacturer-version
 * status. When the driver changes, it moves its handler from the old driver's routing device host
 * to the new one, then re-subscribes to the current routing device's status event. A swapped
 * routing device or a new latest status both trigger Refresh. Subclasses read the status through
 * GetFromLatestStatus.
 */
using System;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.GenericControl;

namespace TempestDante.IODevice.GenericControl
{
    internal abstract class RoutingDeviceStatusFunction : DeviceStatusAssignerFunction
    {
        #region Constructor
        protected RoutingDeviceStatusFunction(FunctionId functionId, DisplayAs displayAs, ValueEventArgs valueEventArgs = null)
            : base(functionId, displayAs, valueEventArgs)
        {
        }
        #endregion


        #region Protected Property
        protected override bool CanGenerateOutput
        {
            // Output is allowed only while a status exists; with no device or status the selector
            // is not run and the bool default, false, is returned.
            get { return base.CanGenerateOutput && GetFromLatestStatus(status => status != null); }
        }
        #endregion

        #region Method
        protected override void HandleDeviceChanged(DanteDeviceDriver oldDeviceDriver)
        {
            // Subscriptions are updated before the base handling, so the routing device field
            // already refers to the new driver's device.
            UpdateRoutingDeviceHostSubscription(oldDeviceDriver);
            UpdateRoutingDeviceSubscription();

            base.HandleDeviceChanged(oldDeviceDriver);
        }

        private void UpdateRoutingDeviceHostSubscription(DanteDeviceDriver oldDeviceDriver)
        {
            if (oldDeviceDriver != null)
                oldDeviceDriver.DanteRoutingDeviceHost.RoutingDeviceChanged -= OnRoutingDeviceChanged;

            if (DanteDeviceDriver != null)
                DanteDeviceDriver.DanteRoutingDeviceHost.RoutingDeviceChanged += OnRoutingDeviceChanged;
        }

        private void UpdateRoutingDeviceSubscription()
        {
            // Unhooking the previous device first keeps a replaced device from still triggering
            // Refresh.
            if (routingDevice != null)
                routingDevice.ManufacturerVersionsHandler.LatestStatusChanged -= OnLatestStatusChanged;

            routingDevice = DanteDeviceDriver?.DanteRoutingDeviceHost.RoutingDevice;

            if (routingDevice != null)
                routingDevice.ManufacturerVersionsHandler.LatestStatusChanged += OnLatestStatusChanged;
        }


        protected TResult GetFromLatestStatus<TResult>(Func<DeviceManufacturerVersionsStatus, TResult> selector)
        {
            // With no device or status the type's default is returned, for example 0 for an int
            // selector.
            if (routingDevice == null)
                return default(TResult);

            var status = routingDevice.ManufacturerVersionsHandler.LatestStatus;

            if (status == null)
                return default(TResult);

            return selector(status);
        }

        private void OnRoutingDeviceChanged(object sender, EventArgs e)
        {
            // Re-subscribing before Refresh makes status reads use the new device.
            UpdateRoutingDeviceSubscription();
            Refresh();
        }

        private void OnLatestStatusChanged(object sender, EventArgs e)
        {
            Refresh();
        }
        #endregion

        #region Private Field
        private RoutingDevice routingDevice;
        #endregion
    }
}
