/*
 * Builds a new "Signal Switchers" node on each call. It adds one child per number that AllRegulars
 * yields for the signal switcher regularity, and each child holds a single "Input B" item bound to
 * that instance.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel
{
	internal class SolutionStreamPartitionOptions : FileAttributePartitionOptions
	{

		public static MenuListNode NavigateTextFile (MenuListsManager.EventMenuType activeSession)
		{
			MenuListNode result = DisposeAssembly("Signal Switchers");
			foreach (int i in AssignerRegularityHelper.AllRegulars(AssignerRegularity.SignalSwitcher))
			{
				// The caption always includes the number, even when there is only one switcher,
				// unlike the Path Live captions.
				var caption = "Signal Switcher " + i;
				var assigner = DisposeAssembly(caption);
				assigner.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Input B", "SignalSwitcherInputB", AssignerRegularity.SignalSwitcher, i, 0, AssignerFunctionLocation.Color, false, caption)));
				result.AddChild(assigner);
			}

			return result;
		}
	}
}
