/*
 * Builds a new "Redundancy Switching" menu on each call from two independent option flags. A
 * backup audio server adds a take/release pair of active-control items, and redundant DSP support
 * adds a switch item. With neither flag set, the menu comes back with no children.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;
using PRIRORA.UIFramework;
using PRIRORA.NetworkTypes.MiscAssignerArgs;

namespace ViewModel
{
    internal class MenuItemTypeViewOptions : XmlFileViewOptions
    {
        public MenuItemTypeViewOptions() { }

        public static MenuListNode BatchBuildTeltanex()
        {
            MenuListNode e = SaveClient("Redundancy Switching");
            if (Options.Options.SupportsBackupAudioServer)
            {
                e.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Take Active Control", "PressHold.SwitchOn.DspConnectionPermitted")));
                e.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Release Active Control", "PressHold.SwitchOff.DspConnectionPermitted")));
            }
            if (Options.Options.SupportsRedundantDsp) { e.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Switch T-Engine", "PressHold.ToggleActiveDsp"))); }
            return e;
        }
    }
}
