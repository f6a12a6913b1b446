/*
 * Builds a new Redundancy Switching menu, filled according to two product options read on each
 * call. With backup audio server support it adds press-and-hold items to take and release active
 * control, using SwitchOn and SwitchOff forms of the same DspConnectionPermitted id. With
 * redundant DSP support it adds an item that toggles the active DSP. With neither option the
 * branch is returned with no children.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using ViewModel.AssignerUIUtils;

namespace ViewModel {
    internal class TextFileTypeBookmarkConverter : ContextFactoryBookmarkConverter {
        public TextFileTypeBookmarkConverter() {
        }
        public static MenuListNode CleanAddin() {
            var menu = PublishAssembly("Redundancy Switching");
            if (Options.Options.SupportsBackupAudioServer) {
                menu.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                    "Take Active Control", "PressHold.SwitchOn.DspConnectionPermitted", AssignerRegularity.MasterOnly, 0, 0, AssignerFunctionLocation.Bank,
                    false, null, null, null)));
                menu.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                    "Release Active Control", "PressHold.SwitchOff.DspConnectionPermitted", AssignerRegularity.MasterOnly, 0, 0, AssignerFunctionLocation.Bank,
                    false, null, null, null)));
            }
            if (Options.Options.SupportsRedundantDsp)
                menu.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                    "Switch T-Engine", "PressHold.ToggleActiveDsp", AssignerRegularity.MasterOnly, 0, 0, AssignerFunctionLocation.Bank,
                    false, null, null, null)));
            return menu;
        }
    }
}
