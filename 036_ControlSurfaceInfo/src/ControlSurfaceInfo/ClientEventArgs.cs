/*
 * Abstract base for per-tile objects: the constructor keeps the integer ID and assigns a
 * "TileTestMode" display whose changes reach SortPlugin, which runs the subclass's DoAssignment.
 * BatchBuildTemplate hands the stored ID back out, and ActivitySettings lists it in its tile
 * table.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using USBTiles;

namespace ControlSurfaceInfo
{
	public abstract class ClientEventArgs
	{
		private readonly int queryID;
		
		public abstract void DoAssignment(bool inTestMode = false);
		
		protected ClientEventArgs(int queryID, TileType activeFont)
		{
			this.queryID = queryID;
			EventAssignerControl 
				tileDisplay = new EventAssignerControl(
					"TileAssignment Test Mode Monitor", AssignerRegularity.RegularOutputButton, 0, TemplateInfoAspectToken.RebuildView(queryID, TemplateInfoAspectToken.RebuildVector(activeFont))
	            );
			tileDisplay.DisplayChanged += this.SortPlugin; //Added so can get display from device.
			Assigner.TheAssigner.AssignByName(tileDisplay, "TileTestMode", AssignerRegularity.RegularOutputButton, 0, 0, AssignerFunctionLocation.WhereveryTheUserWantIt);

		}
		
		public int BatchBuildTemplate
		{
			get
			{
				return this.queryID;
			}
		}
		
		private void SortPlugin(object queryID, ValueEventArgs activeFont )
		{
			EnumValueEventArgs<TileTestModeType> ee = activeFont as EnumValueEventArgs<TileTestModeType>;
			if (ee != null)
			{
				// Any mode other than TileTestOff, such as TileTestSoak or TileTestMole, passes
				// true; other value types are ignored.
				DoAssignment(ee.EnumValue != TileTestModeType.TileTestOff);
			}
		}
	}
}
