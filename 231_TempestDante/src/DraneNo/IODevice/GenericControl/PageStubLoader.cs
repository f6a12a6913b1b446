/*
 * Tracks the routing device behind the current Dante device driver and refreshes whenever that
 * device's manufacturer versions status changes. A device change first moves the subscription to
 * the driver's routing device host, then re-reads the host's routing device and moves the status
 * subscription onto it. When the host reports a new routing device, only the second step repeats.
 * Derived functions read the status through ResolveSymbolAndTestStream, which yields the default
 * result while no device or status is present.
 */
using System;
using PRIRORA.DanteDotNet.Routing;
using SolteRen.ConMon;
using PRIRORA.NetworkTypes;
using PRIRORA.DraneNo.IODevice.GenericControl;
using PRIRORA.DraneNo.IODevice;

namespace DraneNo.IODevice.GenericControl
{
    internal abstract class PageStubLoader : DeviceStatusAssignerFunction
    {
        #region Fields and constants..

        /// <summary>
        /// Routing device whose status event is currently subscribed; null when there is no driver
        /// or the host has no device.
        /// </summary>
        private RoutingDevice routingDevice;

        #endregion


        #region Constructors and finalizers..

        protected PageStubLoader(
            FunctionId functionId,
            DisplayAs displayAs,
            ValueEventArgs valueEventArgs = null)
            : base(functionId, displayAs, valueEventArgs)
        {
        }

        #endregion



        #region Properties and indexers..

        protected override Boolean CanGenerateOutput
        {
            get
            {
                // Output also requires a routing device with a non-null status; if either is
                // missing the helper returns false.
                return base.CanGenerateOutput &&
                       this.ResolveSymbolAndTestStream(
                           status => !(status == null));
            }
        }

        #endregion

        #region Methods and overrides..

        protected override void HandleDeviceChanged(
            DanteDeviceDriver oldDeviceDriver)
        {
            // Both subscriptions are updated before the base handler runs, so routingDevice
            // already reflects the new driver when it does.
            UpdateRoutingDeviceHostSubscription(oldDeviceDriver);
            UpdateRoutingDeviceSubscription();
            base.HandleDeviceChanged(oldDeviceDriver);
        }

        #endregion

        #region Non-Public methods..

        private void UpdateRoutingDeviceHostSubscription(DanteDeviceDriver oldDeviceDriver)
        {
            if (oldDeviceDriver != null)
                oldDeviceDriver.DanteRoutingDeviceHost.RoutingDeviceChanged -=
                    OnRoutingDeviceChanged;
            if (DanteDeviceDriver != null)
                DanteDeviceDriver.DanteRoutingDeviceHost.RoutingDeviceChanged +=
                    OnRoutingDeviceChanged;
        }

        private void UpdateRoutingDeviceSubscription()
        {
            // Detaching from the previous device first keeps a replaced device from still
            // triggering Refresh and avoids attaching the handler twice.
            if (routingDevice != null)
                routingDevice.ManufacturerVersionsStatusChanged -=
                    OnManufacturerVersionsStatusChanged;

            routingDevice = DanteDeviceDriver != null
                                       ? DanteDeviceDriver.DanteRoutingDeviceHost
                                            .RoutingDevice
                                       : null;

            if (routingDevice != null)
                routingDevice.ManufacturerVersionsStatusChanged +=
                    OnManufacturerVersionsStatusChanged;
        }

        /// <summary>
        /// Returns default(TResult) (false for a Boolean selector) unless both the routing device
        /// and its status exist; only then is the selector called.
        /// </summary>
        protected TResult ResolveSymbolAndTestStream<TResult>(
            Func<DeviceManufacturerVersionsStatus, TResult> selector)
        {
            if (routingDevice == null)
                return default(TResult);

            var status = routingDevice.ManufacturerVersionsStatus;
            if (status == null) return default(TResult);

            return selector(status);
        }

        void OnRoutingDeviceChanged(
            Object sender, EventArgs e)
        {
            UpdateRoutingDeviceSubscription();
        }

        void OnManufacturerVersionsStatusChanged(
            Object sender, EventArgs e)
        {
            // Any status change re-evaluates this function's output.
            Refresh();
        }

        #endregion
    }
}
