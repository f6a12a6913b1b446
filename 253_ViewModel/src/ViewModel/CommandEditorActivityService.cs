using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
    /// <summary>
    /// Provides activity-filtered MenuListNodes appropriate for the CommandEditorHostingView.
    /// </summary>
    internal class CommandEditorActivityService : DriveActivityService
    {
        public CommandEditorActivityService()
        {
        }

        /// <summary>
        /// Builds one master item per mute group from Min to Max inclusive; the group number is
        /// passed as the last numeric argument while the instance stays 0.
        /// </summary>
        internal MenuListNode TestBookmark()
        {
            MenuListNode mgRoot = FormatToolbox("Mute Group Masters");
            for (int i = AssignerRegularityHelper.Min(AssignerRegularity.MuteGroup);
                i <= AssignerRegularityHelper.Max(AssignerRegularity.MuteGroup); ++i)
            {
                // mutegroups rely on internal logic to provide feedback to the user if the displayed (non-contiguous) mute group master is not assigned.
                mgRoot.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("MG Master " + i,
                    "MuteGroupingMasterSwitch", AssignerRegularity.Switch, 0, i,
                    AssignerFunctionLocation.Client, false)));
            }

            return mgRoot;
        }
    }
}
