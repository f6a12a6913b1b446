/*
 * Base for assigner functions that display data from a Dante device's manufacturer-versions
 * status. It keeps two levels of subscription: the driver's routing device host, whose
 * RoutingDeviceChanged re-attaches to the host's current routing device and refreshes, and that
 * routing device's versions handler, whose StatusChanged refreshes. Subclasses read the status
 * only through FromLatestVersionsStatus, which returns default values while no device or status is
 * present.
 */
using SolteRen.ConMon;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.GenericControl;
using System;

namespace TempestDante.IODevice.GenericControl
{
    abstract class DeviceVersionsStatusFunction : DeviceStatusAssignerFunction
    {

        protected DeviceVersionsStatusFunction( FunctionId functionId, 
                                                DisplayAs  displayAs, 
                                                ValueEventArgs defaultValue = null )
            :base( functionId, displayAs, defaultValue ) 
        {
        }

        protected override bool CanGenerateOutput 
        {
            get 
            {
                if( base.CanGenerateOutput )
                {
                    // The selector only runs on a non-null status, so this is true exactly when a
                    // routing device and a latest status both exist; otherwise default(bool) gives
                    // false.
                    return FromLatestVersionsStatus( status => status != null );
                }
                return false;
            }
        }

        protected override void HandleDeviceChanged( PRIRORA.TempestDante.IODevice.DanteDeviceDriver oldDeviceDriver ) 
        {
            // Both attachments run before the base handling, so routingDevice already belongs to
            // the new driver when the base handler runs.
            AttachRoutingDeviceHost( oldDeviceDriver );
            AttachRoutingDevice();
            base.HandleDeviceChanged( oldDeviceDriver );
        }

        private void AttachRoutingDeviceHost( PRIRORA.TempestDante.IODevice.DanteDeviceDriver oldDeviceDriver ) 
        {

            if( oldDeviceDriver != null )
            {
                oldDeviceDriver.DanteRoutingDeviceHost.RoutingDeviceChanged
                    -= HandleRoutingDeviceChanged;
            }
            if( DanteDeviceDriver != null )
            {
                DanteDeviceDriver.DanteRoutingDeviceHost.RoutingDeviceChanged
                    += HandleRoutingDeviceChanged;
            }
        }

        /// <summary>
        /// The routing device currently subscribed to, kept so its StatusChanged handler can be
        /// removed when the device is replaced.
        /// </summary>
        private RoutingDevice routingDevice;

        private void AttachRoutingDevice() 
        {
            if( routingDevice != null )
            {
                routingDevice.ManufacturerVersionsHandler.StatusChanged
                    -= HandleVersionsStatusChanged;
            }
            // With no driver the field becomes null, and FromLatestVersionsStatus then returns
            // default(T).
            routingDevice = 
                DanteDeviceDriver != null 
                ? DanteDeviceDriver.DanteRoutingDeviceHost.RoutingDevice 
                : null;
            if( routingDevice != null )
            {
                routingDevice.ManufacturerVersionsHandler.StatusChanged
                    += HandleVersionsStatusChanged;
            }
        }

        protected T FromLatestVersionsStatus<T>( Func<DeviceManufacturerVersionsStatus, T> selector )
        {
            if(routingDevice == null)
            {
                // default(T) is null for string selectors and false for bool, which callers here
                // treat as no data.
                return default( T );
            }
            DeviceManufacturerVersionsStatus status = routingDevice.ManufacturerVersionsHandler.LatestStatus;
            if( status == null )
            {
                return default( T );
            }
            return selector.Invoke( status );
        }

        private void HandleRoutingDeviceChanged( object sender, EventArgs e ) 
        {
            AttachRoutingDevice();
            Refresh();
        }

        private void HandleVersionsStatusChanged( object sender, EventArgs e ) 
        {
            Refresh();
        }

    } // class
}
