using System;
using System.Linq;

using PRIRORA.TempestDante.IODevice.GenericControl;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.DanteDotNet.Routing;
using SolteRen.ConMon;
using PRIRORA.NetworkTypes;

namespace TempestDante.IODevice.GenericControl
{
    /// <summary>
    /// Provides a basis for Output Renamer and Input Renamer
    /// </summary>
    internal abstract class ProjectEditorPartitionOptions : DeviceStatusAssignerFunction
    {
        private RoutingDevice routingDevice;

        /// <summary>
        /// Initialises a new instance of the ProjectEditorPartitionOptions class that
        /// subscribes to status from any parent that represents a device with the 
        /// given access level lock.
        /// </summary>
        /// <param name="functionId">The access level required of the parent device.</param>
        /// <param name="minimumDisplay">The minimum presentation mode to use parent device
        /// instead of the optional device.</param>
        /// <param name="optionalDevice">The optional device. A value of null is acceptable
        /// if the subclass uses another means to obtain other appropriate devices.</param>
        protected ProjectEditorPartitionOptions(FunctionId functionId, DisplayAs minimumDisplay,
            ValueEventArgs optionalDevice = null)
            : base(functionId, minimumDisplay, optionalDevice)
        {
        }
        /// <summary>
        /// The value of the base class property, and True if the manufacturer versions status
        /// is available
        /// </summary>
        protected override bool CanGenerateOutput
        {
            get
            {
                // RemoveFileAndSaveStream gives false when there is no routing device or no status
                // yet, so output stays disabled until manufacturer status is known.
                return base.CanGenerateOutput 
                    && RemoveFileAndSaveStream(status => status != null);
            }
        }

        /// <summary>
        /// Handles a change to the device driver by changing the subscription to the driver event,
        /// detaching from any manufacturer information, calling the base class, and raising events.
        /// </summary>
        /// <param name="oldDeviceDriver">The former device.</param>
        protected override void HandleDeviceChanged(DanteDeviceDriver oldDeviceDriver)
        {
            // The routing device is attached before the base class runs, so CanGenerateOutput
            // already reflects the new driver's status when the base class raises its events.
            UpdateRoutingDeviceSubscription(oldDeviceDriver);
            AttachRoutingDevice();
            base.HandleDeviceChanged(oldDeviceDriver);
        }

        #region Private Methods
        /// <summary>
        /// Moves the routing device change subscription from the prior driver to the current one.
        /// </summary>
        /// <param name="oldDeviceDriver">The prior device driver.</param>
        private void UpdateRoutingDeviceSubscription(DanteDeviceDriver oldDeviceDriver)
        {
            // The old driver is null on first assignment, and the current one is null after
            // removal, which leaves no subscription.
            if (oldDeviceDriver != null)
                oldDeviceDriver.DanteRoutingDeviceHost.RoutingDeviceChanged -= 
                    HandleRoutingDeviceChanged;
            if (DanteDeviceDriver != null)
                DanteDeviceDriver.DanteRoutingDeviceHost.RoutingDeviceChanged += 
                    HandleRoutingDeviceChanged;
        }
        /// <summary>
        /// Detaches from the previous routing device, insofar as its manufacturer status
        /// is concerned, takes the current routing device, and then attaches to that routing device
        /// in a manner concerned with the manufacturer status
        /// </summary>
        private void AttachRoutingDevice()
        {
            // Unsubscribe before the field is replaced, or the previous device's status changes
            // would keep refreshing this function. The handler must be a
            // TimeoutRetryDeviceStatusHandler, because the cast throws for any other type.
            if (routingDevice != null)
                ((TimeoutRetryDeviceStatusHandler)routingDevice.ManufacturerVersionsHandler).StatusChanged -= 
                    HandleManufacturerStatusChanged;
            // This is null whenever there is no driver, so nothing is attached and output stays
            // disabled.
            routingDevice = DanteDeviceDriver?.DanteRoutingDeviceHost.RoutingDevice;
            if (routingDevice != null)
                ((TimeoutRetryDeviceStatusHandler)routingDevice.ManufacturerVersionsHandler).StatusChanged += 
                    HandleManufacturerStatusChanged;
        }
        #endregion
        /// <summary>
        /// Calls the specified function with the information retrieved from dante device if 
        /// available
        /// </summary>
        /// <typeparam name="TResult">The type of the result of the specified 
        /// function</typeparam>
        /// <param name="function">The function to call with information retrieved from the dante device</param>
        /// <returns>The result of the specified function, or the default value of the return type
        /// specified if the function could not be invoked because the dante routing device was
        /// not available.</returns>
        protected TResult RemoveFileAndSaveStream<TResult>(Func<DeviceManufacturerVersionsStatus, TResult> function)
        {
            // For a bool result the default is false, so callers cannot tell a missing status from
            // a function that returns false.
            if (routingDevice == null)
                return default(TResult);
            DeviceManufacturerVersionsStatus status = routingDevice.ManufacturerVersionsHandler.LatestStatus;
            if (status == null)
                return default(TResult);
            return function(status);
        }

        /// <summary>
        /// Detaches from the previous routing device, attaches to the manufacturer status
        /// of the new one, and calls refresh
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event data</param>
        private void HandleRoutingDeviceChanged(object sender, EventArgs e)
        {
            // Re-attach first so that Refresh reads the new device's status.
            AttachRoutingDevice();
            Refresh();
        }
        /// <summary>
        /// Calls refresh when the manufacturer status changes
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event data</param>
        private void HandleManufacturerStatusChanged(object sender, EventArgs e)
        {
            // CanGenerateOutput depends on this status, so any change to it needs a refresh.
            Refresh();
        }
    }
}
