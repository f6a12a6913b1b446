/*
 * Builds the Redundancy Switching menu afresh on each call, with no caching. Two console options
 * decide which items are added, and every item is a per-console soft-key function with regular 0
 * sent to the audio server. When neither option is set, the node comes back without any of these
 * items.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel
{
    /// <summary>
    /// Represents the factory for generating dynamic menus for redundancy switching
    /// </summary>
    internal class RedundancySwitchingMenuFactory : FileAttributePartitionOptions
    {
        public static MenuListNode GetRedundancySwitchingBranch()
        {
            MenuListNode redundancySwitching = DisposeAssembly("Redundancy Switching");

            if (Options.Options.SupportsBackupAudioServer)
            {
                // Take and Release are added together as a pair, and only when a backup audio
                // server is supported.
                redundancySwitching.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Take Active Control", "PressHold.SwitchOn.DspConnectionPermitted", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer, false)));
                redundancySwitching.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Release Active Control", "PressHold.SwitchOff.DspConnectionPermitted", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer, false)));
            }

            if (Options.Options.SupportsRedundantDsp)
            {
                redundancySwitching.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Switch T-Engine", "PressHold.ToggleActiveDsp", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer, false)));
            }

            return redundancySwitching;
        }
    }
}
