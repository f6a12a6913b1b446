/*
 * Drives an on/off light that shows whether the assigned Dante device has been browsed, starting
 * from Off. When the assigned driver changes, the handler moves from the old driver's
 * HasBeenBrowsedChanged event to the new driver's, and each such event calls Refresh;
 * RefreshDisplays sends the LED value worked out from the current driver. The nested Builder
 * creates instances whose FunctionId is named DeviceHasBeenBrowsed for the given regularity and
 * index.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.TempestDante.IODevice.GenericControl;

namespace TempestDante.IODevice.GenericControl
{
    sealed class DeviceHasBeenBrowsedFunction : DeviceStatusAssignerFunction
    {

        public DeviceHasBeenBrowsedFunction( FunctionId functionId )
            : base( functionId, DisplayAs.LighControllerState, LedValueEventArgs.Off )
        {
        }

        protected override void HandleDeviceChanged( PRIRORA.TempestDante.IODevice.DanteDeviceDriver oldDeviceDriver )
        {
            base.HandleDeviceChanged( oldDeviceDriver );
            // Unsubscribing from the old driver keeps a replaced device from still refreshing this
            // function.
            if( oldDeviceDriver != null )
            {
                oldDeviceDriver.HasBeenBrowsedChanged
                    -= HandleHasBeenBrowsedChanged;
            }
            if( DanteDeviceDriver != null )
            {
                DanteDeviceDriver.HasBeenBrowsedChanged
                    += HandleHasBeenBrowsedChanged;
            }
        }

        void HandleHasBeenBrowsedChanged( object sender, System.EventArgs e ) 
        {
            Refresh();
        }

        protected override void RefreshDisplays() 
        {
            this.SendToDisplays( GetLedValue() );
        }

        /// <summary>
        /// Off covers both the case of no assigned device and a device not yet browsed; only a
        /// browsed device gives On.
        /// </summary>
        private LedValueEventArgs GetLedValue() 
        {
            PRIRORA.TempestDante.IODevice.DanteDeviceDriver device = DanteDeviceDriver;
            if( device == null )
            {
                return LedValueEventArgs.Off;
            }
            if( !device.HasBeenBrowsed )
            {
                return LedValueEventArgs.Off;
            }
            return LedValueEventArgs.On;
        }


        public class Builder : IBuildsDeviceControlComponent
        {
            IDeviceControlComponent IBuildsDeviceControlComponent.
                Build( AssignerRegularity regularity,
                       System.Int32 index ) 
            {
                return new DeviceHasBeenBrowsedFunction(
                                 new FunctionId( "DeviceHasBeenBrowsed", regularity, index, 0 ) );
            }
        }

    } // class
}
