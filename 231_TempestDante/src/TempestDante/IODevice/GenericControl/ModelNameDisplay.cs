/*
 * Shows the device model name as seven-segment text, starting out blank. Each display refresh
 * looks the name up through SearchBuilder. The nested Factory builds instances keyed DeviceModel
 * at the given regularity and index.
 */
using PRIRORA.IODevice.GenericControl;
using PRIRORA.NetworkTypes;

namespace TempestDante.IODevice.GenericControl
{
	internal sealed class ModelNameDisplay : NetworkStackMethodTree
	{
        public ModelNameDisplay(FunctionId functionId) : base(functionId, DisplayAs.SevenSegmentViaText, EmptyText) { }
        private static readonly TextValueEventArgs EmptyText = new TextValueEventArgs(string.Empty);
		/// <summary>
		/// A null name sends nothing, so the displays keep their previous text.
		/// </summary>
		protected override void RefreshDisplays() { var text = GetModelName(); if(text != null) SendToDisplays(new TextValueEventArgs(text)); }
		private string GetModelName() { return SearchBuilder(q => q.ModelName); }
		    
        public class Factory : IBuildsDeviceControlComponent
        {
            IDeviceControlComponent IBuildsDeviceControlComponent.Build(AssignerRegularity regularity, int index)
            { return new ModelNameDisplay(new FunctionId("DeviceModel", regularity, index, 0)); }
        }
    }
}
