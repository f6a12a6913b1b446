using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.LiveTabletBridge.AssignerConfig
{
	public partial class TabletEffectsGroups : GroupBuilder
	{
		/// <summary>
		/// Builds the function group for the video-HD effects rack. Each entry is added as a popup
		/// at 0, 0 on the history layer, so none of them gets its own regular slot.
		/// </summary>
		private static FunctionGroup BuildVhdFunctionGroup( FunctionGroupSpecifier groupSpec )
		{
			// The cast starts the AddFunction chain from the FunctionGroup type this method
			// returns. The null third argument is passed through to EffectFunctionGroup as given.
			return ( (FunctionGroup) new EffectFunctionGroup( groupSpec.ToFunctionGroupId( @"FxVhdFunctions" ), EffectsRackType.TheVideoHdEffectsRack, null ) )
				.AddFunction( @"VhdInGain", AssignerRegularity.Popup, 0, 0, AssignerFunctionLocation.HistoryLayer )
				.AddFunction( @"VhdInGain", AssignerRegularity.Popup, 0, 0, AssignerFunctionLocation.HistoryLayer )
				.AddFunction( @"VhdInputMeter", AssignerRegularity.Popup, 0, 0, AssignerFunctionLocation.HistoryLayer )
				.AddFunction( @"VhdEffect", AssignerRegularity.Popup, 0, 0, AssignerFunctionLocation.HistoryLayer )
				.AddFunction( @"VhdEffect", AssignerRegularity.Popup, 0, 0, AssignerFunctionLocation.HistoryLayer )
				.AddFunction( @"VhdClip", AssignerRegularity.Popup, 0, 0, AssignerFunctionLocation.HistoryLayer )
				.AddFunction( @"VhdCurve", AssignerRegularity.Popup, 0, 0, AssignerFunctionLocation.HistoryLayer )
				.AddFunction( @"VhdCurve", AssignerRegularity.Popup, 0, 0, AssignerFunctionLocation.HistoryLayer )
				.AddFunction( @"VhdOrder", AssignerRegularity.Popup, 0, 0, AssignerFunctionLocation.HistoryLayer )
				.AddFunction( @"VhdOrder", AssignerRegularity.Popup, 0, 0, AssignerFunctionLocation.HistoryLayer )
				.AddFunction( @"VhdOutGain", AssignerRegularity.Popup, 0, 0, AssignerFunctionLocation.HistoryLayer )
				.AddFunction( @"VhdOutGain", AssignerRegularity.Popup, 0, 0, AssignerFunctionLocation.HistoryLayer );
		}
	}
}
