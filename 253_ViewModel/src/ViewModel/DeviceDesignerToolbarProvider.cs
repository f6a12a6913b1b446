/*
 * Builds a "Signal Switchers" menu tree with one group per Block3 index from
 * AssignerRegularityHelper.AllRegulars, each group holding a single "Input B" soft-key item. A
 * fresh tree is built on every call, with group nodes made by the base UpdateVector helper.
 */
using PRIRORA.ViewModel.MenuLists;
using PRIRORA.UIFramework;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Architecture.DomainInterface;

namespace ViewModel
{
	internal class DeviceDesignerToolbarProvider : DomainManagerToolbarProvider
	{
		public DeviceDesignerToolbarProvider()
		{
		}

		public static MenuListNode ChangeActivator(MenuListsManager.EventMenuType lockCache)
		{
			var changeActivatorNode = UpdateVector("Signal Switchers");

			foreach(int i in AssignerRegularityHelper.AllRegulars(AssignerRegularity.Block3))
			{
				string rootSwitchString = "Signal Switcher " + i;
				var rootSwitchNode = UpdateVector(rootSwitchString);

				// Regularity Block3 with index i gives each item its own index, and the group
				// label is passed again as the item's last argument.
				rootSwitchNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Input B",
							"SignalSwitcherInputB", AssignerRegularity.Block3, i, 0, AssignerFunctionLocation.Quickbar, false, rootSwitchString)));

				changeActivatorNode.AddChild(rootSwitchNode);
			}
			return changeActivatorNode;
		}
	}
}
