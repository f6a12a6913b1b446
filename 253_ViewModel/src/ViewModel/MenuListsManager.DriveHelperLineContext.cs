/*
 * Builds a fresh "Signal Switchers" menu on each call, with one submenu per signal switcher index,
 * each holding a single "Input B" softkey item bound to that index.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.MenuLists;
using PRIRORA.NetworkTypes.MiscAssignerArgs;


namespace ViewModel
{
	internal class DriveHelperLineContext : ConditionServiceLineContext
	{
		public static MenuListNode DisconnectActivity(MenuListsManager.EventMenuType captionID)
		{
			var infoMenu = RegisterTextFile("Signal Switchers");
			foreach (int i in AssignerRegularity.SignalSwitcher.AllRegulars())
			{
				var text = "Signal Switcher " + (i);
				var packetHeader = RegisterTextFile(text);
				// The submenu caption is also passed in the slot where other builders pass a group
				// name.
				var softKeyFunctionMenuItem = new SoftKeyFunctionMenuItem("Input B",
					"SignalSwitcherInputB",
					AssignerRegularity.SignalSwitcher,
					i,
					0,
					AssignerFunctionLocation.Softkey,
					false, text, null, null);
				packetHeader.AddChild(new FunctionMenuListNode(softKeyFunctionMenuItem));

				infoMenu.AddChild(packetHeader);
			}

			return infoMenu;
		}
	}
}
