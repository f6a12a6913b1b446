/*
 * Builds a fresh "Redundancy Switching" menu whose items depend on two option flags. With neither
 * flag set, the menu comes back with no children.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.NetworkTypes.MiscAssignerArgs;


namespace ViewModel
{
	internal class ToolbarSetLineContext : ConditionServiceLineContext
	{
		public static MenuListNode DisconnectActivity()
		{
			var redundancyMenu = RegisterTextFile("Redundancy Switching");
			// These two items form a take/release pair on the same target, differing only in the
			// SwitchOn and SwitchOff prefixes.
			if (Options.Options.SupportsBackupAudioServer)
			{
				redundancyMenu.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Take Active Control",
					"SwitchOn.DspConnectionPermitted", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.Softkey, false, null, null, null)));
				redundancyMenu.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Release Active Control",
					"SwitchOff.DspConnectionPermitted", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.Softkey, false, null, null, null)));
			}
			// This flag is checked independently of the one above, so all three items can appear,
			// with the pair first.
			if (Options.Options.SupportsRedundantDsp)
			{
				redundancyMenu.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Switch T-Engine", "ToggleActiveDsp",
					AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.Softkey, false, null, null, null)));
			}
			return redundancyMenu;
		}
	}
}
