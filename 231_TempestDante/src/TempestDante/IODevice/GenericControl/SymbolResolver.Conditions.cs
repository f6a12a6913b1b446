/*
 * Base for device-status functions whose output depends on the routing device's latest
 * manufacturer-versions status. On each device change it moves its RoutingDeviceChanged
 * subscription from the old driver's routing host to the current one. It then re-reads the routing
 * device and moves its StatusChanged subscription the same way. Either event calls Refresh.
 * Subclasses read the status through RegisterDatabase.
 */
using SolteRen.ConMon;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice.GenericControl;
using System;

namespace TempestDante.IODevice.GenericControl
{
    abstract class  SymbolResolverConditionSet 
                        : DeviceStatusAssignerFunction
    {
        /// <summary>
        /// Routing device whose status handler is currently subscribed; it is reassigned only in
        /// UpdateRoutingDevice, so the unsubscribe there always targets the object subscribed
        /// earlier.
        /// </summary>
        RoutingDevice routingDevice;

        protected SymbolResolverConditionSet(PRIRORA.NetworkTypes.FunctionId functionId, DisplayAs displayAs, ValueEventArgs valueArgs = null) 
            : base(functionId, displayAs, valueArgs)
        {
            
        }

        protected override bool CanGenerateOutput
        {
            get
            {
                // RegisterDatabase yields false (the default bool) when there is no routing device
                // or no status yet, so output waits until a status exists.
                return base.CanGenerateOutput
                     && RegisterDatabase(ms => ms != null);
            }
        }

        protected override void HandleDeviceChanged(PRIRORA.TempestDante.IODevice.DanteDeviceDriver oldDeviceDriver)
        {
            // Subscriptions and the routing device are updated before the base handler runs, so it
            // already sees the new device.
            UpdateRoutingHostSubscription(oldDeviceDriver);
            UpdateRoutingDevice();
            base.HandleDeviceChanged(oldDeviceDriver);
        }

        private void UpdateRoutingHostSubscription(PRIRORA.TempestDante.IODevice.DanteDeviceDriver oldDeviceDriver)
        {
            if(oldDeviceDriver != null)
            {
                oldDeviceDriver.DanteRoutingDeviceHost.RoutingDeviceChanged -= HandleRoutingChanged;
            }

            if(DanteDeviceDriver != null)
            {
                DanteDeviceDriver.DanteRoutingDeviceHost.RoutingDeviceChanged += HandleRoutingChanged;
            }
        }

        private void UpdateRoutingDevice()
        {
            if (routingDevice != null)
            {
                ((TimeoutRetryDeviceStatusHandler) routingDevice.ManufacturerVersionsHandler).StatusChanged -= HandleStatusChanged;
            }
 
            routingDevice = DanteDeviceDriver != null ? DanteDeviceDriver.DanteRoutingDeviceHost.RoutingDevice : null;

            if (routingDevice != null)
            {
                ((TimeoutRetryDeviceStatusHandler)routingDevice.ManufacturerVersionsHandler).StatusChanged += HandleStatusChanged;
            }
         }

       
        /// <summary>
        /// The selector is called only with a non-null status; otherwise default(T) comes back,
        /// which is false, zero or null.
        /// </summary>
        protected T RegisterDatabase<T>(Func<DeviceManufacturerVersionsStatus, T> e)
        {
            if (routingDevice == null)
            {
                return default(T);
            }

            var evalStatus = routingDevice.ManufacturerVersionsHandler.LatestStatus;
            if (evalStatus == null)
            {
                return default(T); 
            }

            return e(evalStatus);
        }

        private void HandleRoutingChanged(object sender, EventArgs args)
        {
            // The host replaced its device, so subscribe to the new one before Refresh reads its
            // status.
            UpdateRoutingDevice();
            Refresh();
        }

        private void HandleStatusChanged(object sender, EventArgs args)
        {
            Refresh();
        }

       
    }
}
