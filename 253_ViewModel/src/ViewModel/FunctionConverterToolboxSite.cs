/*
 * Builds a Redundancy Switching menu whose items depend on option flags. Backup audio server
 * support adds the take and release active control items, and redundant DSP support adds the
 * T-Engine switch. With neither flag set, the node comes back with no children.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel {
    internal class FunctionConverterToolboxSite : DeviceTableToolboxSite {
        /// <summary>
        /// Makes a new node on every call and reads the option flags at that moment, so later calls
        /// follow any change to those options.
        /// </summary>
        public static MenuListNode AttachVector() {
            MenuListNode vectorFunctions = ToggleDomain("Redundancy Switching");

            if (Options.Options.SupportsBackupAudioServer) {
                //Take Active Control
                vectorFunctions.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Take Active Control", "SwitchOn.DspConnectionPermitted", AssignerRegularity.PathLiveGlobal, 0, 0,
                    AssignerFunctionLocation.Array)));
                //Release Active Control
                vectorFunctions.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Release Active Control", "SwitchOff.DspConnectionPermitted", AssignerRegularity.PathLiveGlobal, 0, 0,
                    AssignerFunctionLocation.Array)));
            }
            if (Options.Options.SupportsRedundantDsp) {
                vectorFunctions.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Switch T-Engine", "ToggleActiveDsp", AssignerRegularity.PathLiveGlobal, 0, 0,
                    AssignerFunctionLocation.Array)));
            }

            return vectorFunctions;
        }
    }
}
