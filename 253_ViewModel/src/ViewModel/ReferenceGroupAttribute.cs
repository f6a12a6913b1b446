/*
 * Builds a new "Mute Group Masters" branch on every call, with nothing cached. It holds one "MG
 * Master n" item for each number from AssignerRegularityHelper.Min to Max inclusive, passing that
 * number as the fifth argument.
 */
using System.Linq;

using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
	internal class ReferenceGroupAttribute : PageInvokerGroupAttribute
	{
		public ReferenceGroupAttribute() : base() { }

		internal MenuListNode HideActivity()
		{
			MenuListNode functionList = ExtractAction("Mute Group Masters");

			for (int infoCount = AssignerRegularityHelper.Min(AssignerRegularity.MUTE_GROUP_MASTER); infoCount <= AssignerRegularityHelper.Max(AssignerRegularity.MUTE_GROUP_MASTER); infoCount++)
			{
				functionList.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("MG Master " + infoCount, "MuteGroupingMasterSwitch", AssignerRegularity.OUTPUT_GROUP_ASSIGNMENT, 0, infoCount, AssignerFunctionLocation.ASSIGNER_ROTARY, false)));
			}

			return functionList;
		}
	}
}
