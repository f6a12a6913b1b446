/*
 * Abstract device-status function that follows the routing device of the current Dante device
 * driver and refreshes when that device, or its manufacturer-versions status, changes. On a device
 * change it moves its RoutingDeviceChanged subscription from the old driver to the new one, moves
 * its StatusChanged subscription to the current routing device, then hands over to the base class.
 * Subclasses read the latest manufacturer-versions status through SearchBuilder, which also gates
 * CanGenerateOutput.
 */
using System;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.GenericControl;

namespace TempestDante.IODevice.GenericControl
{
    internal abstract class NetworkStackMethodTree : DeviceStatusAssignerFunction
    {
        #region Fields
        /// <summary>
        /// Routing device whose status handler is currently subscribed, kept so that handler can be
        /// unsubscribed once the device is replaced.
        /// </summary>
        private RoutingDevice routingDevice;
        #endregion

        #region Constructors
        protected NetworkStackMethodTree(FunctionId functionId, DisplayAs displayAs, ValueEventArgs defaultValue = null)
            : base(functionId, displayAs, defaultValue)
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// SearchBuilder yields false when there is no routing device or no latest status, so
        /// output needs both the base condition and an available status.
        /// </summary>
        protected override bool CanGenerateOutput =>
            base.CanGenerateOutput && SearchBuilder(status => status != null);
        #endregion

        #region Methods
        #region Override Methods
        protected override void HandleDeviceChanged(DanteDeviceDriver oldDeviceDriver)
        {
            UpdateDeviceDriverSubscription(oldDeviceDriver);
            UpdateRoutingDevice();
            // The base call comes last, so it runs after routingDevice already points at the new
            // driver's device.
            base.HandleDeviceChanged(oldDeviceDriver);
        }
        #endregion

        #region Private Methods
        private void UpdateDeviceDriverSubscription(DanteDeviceDriver oldDeviceDriver)
        {
            if (oldDeviceDriver != null)
            {
                oldDeviceDriver.DanteRoutingDeviceHost.RoutingDeviceChanged -= OnRoutingDeviceChanged;
            }

            if (DanteDeviceDriver != null)
            {
                DanteDeviceDriver.DanteRoutingDeviceHost.RoutingDeviceChanged += OnRoutingDeviceChanged;
            }
        }

        private void UpdateRoutingDevice()
        {
            // StatusChanged is reached through a cast to TimeoutRetryDeviceStatusHandler, and the
            // same cast is used on both the unsubscribe and subscribe paths.
            if (routingDevice != null)
            {
                ((TimeoutRetryDeviceStatusHandler)routingDevice.ManufacturerVersionsHandler).StatusChanged -= OnManufacturerVersionsStatusChanged;
            }

            routingDevice = DanteDeviceDriver?.DanteRoutingDeviceHost.RoutingDevice;

            if (routingDevice != null)
            {
                ((TimeoutRetryDeviceStatusHandler)routingDevice.ManufacturerVersionsHandler).StatusChanged += OnManufacturerVersionsStatusChanged;
            }
        }

        /// <summary>
        /// Returns default(TResult), such as null, false or zero, when no routing device or no
        /// latest status exists; otherwise it applies selector to that status.
        /// </summary>
        protected TResult SearchBuilder<TResult>(Func<DeviceManufacturerVersionsStatus, TResult> selector)
        {
            if (routingDevice == null)
            {
                return default(TResult);
            }

            DeviceManufacturerVersionsStatus status = routingDevice.ManufacturerVersionsHandler.LatestStatus;
            return status == null ? default(TResult) : selector(status);
        }
        #endregion

        #region callback handlers
        private void OnRoutingDeviceChanged(object sender, EventArgs e)
        {
            // Re-reading the routing device moves the status subscription to the replacement
            // before the refresh.
            UpdateRoutingDevice();
            Refresh();
        }

        private void OnManufacturerVersionsStatusChanged(object sender, EventArgs e)
        {
            Refresh();
        }
        #endregion
        #endregion
    }
}
