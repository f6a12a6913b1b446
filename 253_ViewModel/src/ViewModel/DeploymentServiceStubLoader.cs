using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel
{
    /// <summary>
    /// Creates a MenuListNode filled with commands.
    /// </summary>
    internal class DeploymentServiceStubLoader : ClientLayoutStubLoader
    {
        /// <summary>
        /// Construct the loader
        /// </summary>
        public DeploymentServiceStubLoader()
            : base()
        {
        }

        /// <summary>
        /// Method that creates the Mute Group Master branch for the virtual function
        /// branch.
        /// </summary>
        /// <returns>the filled branch, containing all pre-set virtual functions.</returns>
        internal MenuListNode DetachAction()
        {
            // Builds a new node on each call, because this loader keeps no cache.
            MenuListNode mgMasterMenu = AllocateCommand("Mute Group Masters");

            // Both bounds are inclusive, so the loop covers the full mute group range given by the
            // helper. If Min is greater than Max, the branch is returned empty.
            for (int index = AssignerRegularityHelper.Min(AssignerRegularity.MuteGroups);
                index <= AssignerRegularityHelper.Max(AssignerRegularity.MuteGroups); index++)
            {
                // All masters share one command name and use the FunctionHardKeys regularity. The
                // group number goes in the second index, and the first index stays 0.
                mgMasterMenu.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("MG Master " + index,
                    "MuteGroupingMasterSwitch",
                    AssignerRegularity.FunctionHardKeys,
                0, index, AssignerFunctionLocation.Button, false, "", "")));
            }
            return mgMasterMenu;
        }
    }
}
