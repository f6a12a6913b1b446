/*
 * Shows the device manufacturer's name as seven-segment text, starting out blank. Each display
 * refresh looks the name up through SearchBuilder. The nested Factory builds instances keyed
 * DeviceManufacturer at the given regularity and index.
 */
using PRIRORA.IODevice.GenericControl;
using PRIRORA.NetworkTypes;

namespace TempestDante.IODevice.GenericControl
{
	internal sealed class ManufacturerNameDisplay : NetworkStackMethodTree
	{
        public ManufacturerNameDisplay(FunctionId functionId) : base(functionId, DisplayAs.SevenSegmentViaText, EmptyText) { }
        private static readonly TextValueEventArgs EmptyText = new TextValueEventArgs(string.Empty);
		/// <summary>
		/// A null name sends nothing, so the displays keep the text they last showed.
		/// </summary>
		protected override void RefreshDisplays() { var text = GetManufacturerName(); if(text != null) SendToDisplays(new TextValueEventArgs(text)); }
		private string GetManufacturerName() { return SearchBuilder(q => q.ManufacturerName); }
		    
        public class Factory : IBuildsDeviceControlComponent
        {
            IDeviceControlComponent IBuildsDeviceControlComponent.Build(AssignerRegularity regularity, int index)
            { return new ManufacturerNameDisplay(new FunctionId("DeviceManufacturer", regularity, index, 0)); }
        }
    }
}
