/*
 * Builds a "Redundancy Switching" menu whose items depend on two option flags read at call time.
 * Unlike the cached providers, each call makes a fresh tree, so a flag change shows on the next
 * call.
 */
using PRIRORA.ViewModel.MenuLists;
using PRIRORA.UIFramework;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Architecture.DomainInterface;

namespace ViewModel
{
	internal class PathServiceToolbarProvider : DomainManagerToolbarProvider
	{
		public PathServiceToolbarProvider()
		{
		}

		public static MenuListNode ChangeActivator()
		{
			var changeActivatorNode = UpdateVector("Redundancy Switching");

			// The take and release items are added as a pair, first in the menu, when the backup
			// flag is set.
			if(Options.Options.SupportsBackupAudioServer)
			{
				changeActivatorNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Take Active Control",
							"SwitchOn.DspConnectionPermitted", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.Quickbar, false)));

				changeActivatorNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Release Active Control",
							"SwitchOff.DspConnectionPermitted", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.Quickbar, false)));
			}
			// Checked independently of the first flag, so with both flags set the menu has three
			// items, and with neither it is an empty group.
			if(Options.Options.SupportsRedundantDsp)
			{
					changeActivatorNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Switch T-Engine",
								"ToggleActiveDsp", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.Quickbar, false)));
			}
			return changeActivatorNode;
		}
	}
}
