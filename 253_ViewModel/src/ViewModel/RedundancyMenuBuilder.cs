using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIConfig;
using PRIRORA.UIFramework;

namespace ViewModel
{
    /// <summary>
    /// Builds the redundancy switching folder from the rack-level options.
    /// </summary>
    internal class RedundancyMenuBuilder : MenuBuilder
    {
        public RedundancyMenuBuilder()
        {
        }

        /// <summary>
        /// The folder is returned even when neither option is supported, in which case it has no
        /// children.
        /// </summary>
        public static MenuListNode BuildMenu()
        {
            MenuListNode page = CreateFolder("Redundancy Switching");      
            if (Options.Options.SupportsBackupAudioServer)
            {
                // Take and release are added as a pair on the same rack-level
                // DspConnectionPermitted function, switched on and off.
                page.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Take Active Control", "SwitchOn.DspConnectionPermitted"
                    , AssignerRegularity.Rack, 0, 0, AssignerFunctionLocation.MainPanel)));
                page.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Release Active Control", "SwitchOff.DspConnectionPermitted"
                    , AssignerRegularity.Rack, 0, 0, AssignerFunctionLocation.MainPanel)));
            }
            if (Options.Options.SupportsRedundantDsp)
            {
                page.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Switch T-Engine", "ToggleActiveDsp"
                    , AssignerRegularity.Rack, 0, 0, AssignerFunctionLocation.MainPanel)));
            }
            return (page);
        }

    }
}
