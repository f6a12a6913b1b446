using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel
{
	/// <summary>
	/// Creates the intercancelling functions that assign each talkback group
	/// </summary>
	class TalkbackGroupingSetupManager
	{
		public TalkbackGroupingSetupManager()
		{
			//Create buttons that control assignment of talkback group filter
			var tbGroupAssignedStates = new IntercancelSet(allowSwitchOff: true);

			foreach (int tbGrp in AssignerRegularity.PerTalkbackGroup.AllRegulars())
			{
				// The functions are not stored here; the intercancel set and assigner keep them
				// reachable.
				var tbGroup = new TalkbackGroupingSetupFunction("TalkbackGroupAssign", AssignerRegularity.PerTalkbackGroup, tbGrp, 0, tbGroupAssignedStates);
				tbGroup.GenericAssignerFunction.SetBaseColour(LedColourType.Yellow);
			}
		}
	}
}
