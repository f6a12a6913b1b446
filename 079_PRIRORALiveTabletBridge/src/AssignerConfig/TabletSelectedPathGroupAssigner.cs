/*
 * Extends the selected-path group assigner so that one selected-path control can be pointed at
 * either a tablet function or a small-screen function. The tablet id is also handed to the base
 * constructor as its selected path.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.LiveTabletBridge.AssignerConfig
{
	public class TabletSelectedPathGroupAssigner : SelectedPathGroupAssigner
	{
		/// <summary>
		/// Stored here because the base constructor receives null in its place.
		/// </summary>
		protected readonly NetworkFunctionId m_smallScreenSelectedRegularityRegularFuncId;
		protected readonly NetworkFunctionId m_tabletSelectedRegularityRegularFuncId;

		public TabletSelectedPathGroupAssigner( string controlGroupName, AssignerRegularity controlGroupRegularity, int controlGroupRegular, string functionGroupName, string layerName, NetworkFunctionId tabletSelectedPath, NetworkFunctionId smallScreenSelectedPath )
			:base( controlGroupName, controlGroupRegularity, controlGroupRegular, functionGroupName, layerName, tabletSelectedPath, null )
		{
			m_tabletSelectedRegularityRegularFuncId = tabletSelectedPath;
			m_smallScreenSelectedRegularityRegularFuncId = smallScreenSelectedPath;
		}

		/// <summary>
		/// Reassigns the inherited selected-path control on the shared assigner instance; each call
		/// replaces the previous assignment.
		/// </summary>
		public void SetShouldFollowSmallScreen( bool shouldFollowSmallScreen )
		{
			// True selects the small-screen function id; false returns to the tablet id passed at
			// construction.
			if ( shouldFollowSmallScreen )
				Assigner.TheAssigner.AssignById( (AssignableControl) m_selectedRegularityRegularControl, m_smallScreenSelectedRegularityRegularFuncId );
			else
				Assigner.TheAssigner.AssignById( (AssignableControl) m_selectedRegularityRegularControl, m_tabletSelectedRegularityRegularFuncId );
		}
	}
}
