/*
 * Builds a new "Redundancy Switching" node on each call, without caching. Its items depend on
 * option flags read at call time: backup audio server support adds the take and release active
 * control items, and redundant DSP support adds the engine switch item. When neither flag is set,
 * the node is returned with no children.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
	internal class DialogDictionaryPartitionOptions : FileAttributePartitionOptions
	{

		public static MenuListNode NavigateTextFile ()
		{
			var editA = DisposeAssembly("Redundancy Switching");

			// The take and release items both use the same DspConnectionPermitted target, one
			// prefixed SwitchOn and the other SwitchOff.
			if (Options.Options.SupportsBackupAudioServer)
			{
				editA.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Take Active Control", "SwitchOn.DspConnectionPermitted", AssignerRegularity.Generic, 0, 0, AssignerFunctionLocation.Color, false, null, null, null)));			
				editA.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Release Active Control", "SwitchOff.DspConnectionPermitted", AssignerRegularity.Generic, 0, 0, AssignerFunctionLocation.Color, false, null, null, null)));
			}
			if (Options.Options.SupportsRedundantDsp)
			{
				editA.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Switch T-Engine", "ToggleActiveDsp", AssignerRegularity.Generic, 0, 0, AssignerFunctionLocation.Color, false, null, null, null)));
			}

			return editA;
		}
	}
}
