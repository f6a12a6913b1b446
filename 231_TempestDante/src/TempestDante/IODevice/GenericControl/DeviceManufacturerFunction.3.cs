/*
 * Shows the manufacturer name from the routing device's latest manufacturer-versions status in a
 * text box whose default is empty text. The nested Builder creates instances whose FunctionId is
 * named DeviceManufacturer for a given regularity and index.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.IODevice.GenericControl;

namespace TempestDante.IODevice.GenericControl
{
    sealed class DeviceManufacturerFunction : DeviceVersionsStatusFunction
    {
        private static readonly TextValueEventArgs EmptyText 
            = new TextValueEventArgs( string.Empty );

        public DeviceManufacturerFunction( FunctionId functionId )
            : base( functionId, DisplayAs.Textbox, EmptyText )
        { }

        protected override void RefreshDisplays() 
        {
            String textRout = GetManufacturerName();
            // A null name, which FromLatestVersionsStatus returns when there is no routing device
            // or no status yet, sends nothing to the displays.
            if( textRout != null )
            {
                SendToDisplays( new TextValueEventArgs( textRout ) );
            }
        }

        private string GetManufacturerName() 
        {
            return FromLatestVersionsStatus( status => status.ManufacturerName );
        }

        public class Builder : IBuildsDeviceControlComponent
        {
            IDeviceControlComponent IBuildsDeviceControlComponent.Build( AssignerRegularity regularity, Int32 index ) 
            {
                return new DeviceManufacturerFunction(
                                new FunctionId( "DeviceManufacturer", regularity, index, 0 ) );
            }
        }

    } // class
}
