/*
 * Shows the model name from the routing device's latest manufacturer-versions status in a text box
 * whose default is empty text. The nested Builder creates instances whose FunctionId is named
 * DeviceModel for a given regularity and index.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.IODevice.GenericControl;
using SolteRen.ConMon;

namespace TempestDante.IODevice.GenericControl
{
    sealed class DeviceModelFunction : DeviceVersionsStatusFunction
    {
        private static readonly TextValueEventArgs EmptyText
            = new TextValueEventArgs( string.Empty );

        public DeviceModelFunction( FunctionId functionId )
            : base( functionId, DisplayAs.Textbox, EmptyText )
        { }

        protected override void RefreshDisplays()
        {
            String textRout = GetModelName();
            // A null name, which FromLatestVersionsStatus returns when there is no routing device
            // or no status yet, sends nothing to the displays.
            if( textRout != null )
            {
                SendToDisplays( new TextValueEventArgs( textRout ) );
            }
        }

        private string GetModelName()
        {
            return FromLatestVersionsStatus( 
                status => status.ModelName );
        }

        public class Builder : IBuildsDeviceControlComponent
        {
            IDeviceControlComponent IBuildsDeviceControlComponent.Build( AssignerRegularity regularity, Int32 index )
            {
                return new DeviceModelFunction(
                                new FunctionId( "DeviceModel", regularity, index, 0 ) );
            }
        }
    } // class
}
