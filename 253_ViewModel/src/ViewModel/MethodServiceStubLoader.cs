/*
 * Builds, on first read of KvmFunctionsBranch, a flat branch of seven KVM switching commands and
 * caches it in a field for all later reads. Each command is a SoftKeyFunctionMenuItem wrapped in a
 * FunctionMenuListNode and added directly under the root, with no sub-branches.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.ViewModel.MenuLists;
using PRIRORA.ViewModel.SurfaceButtonAssignments;

namespace ViewModel
{
    /// <summary>
    /// Creates a MenuListNode filled with commands, each held by a
    /// <see cref="FunctionMenuListNode"/> with a <see cref="SoftKeyFunctionMenuItem"/>
    /// </summary>
    internal class MethodServiceStubLoader : ClientLayoutStubLoader
    {
        /// <summary>
        /// Construct the loader
        /// </summary>
        public MethodServiceStubLoader()
            : base()
        {
        }

        /// <summary>
        /// Cached root; it stays null until the getter first calls FindMenu, then is kept and
        /// returned unchanged.
        /// </summary>
        private MenuListNode variableCollection;

        /// <summary>
        /// Returns the root node that has the commands
        /// </summary>
        public MenuListNode KvmFunctionsBranch
        {
            get
            {
                if (variableCollection == null)
                {
                    FindMenu();
                }
                return variableCollection;
            }
        }

        /// <summary>
        /// Assigns the field before adding children, so the getter's null check never passes again
        /// once this has run. It has no null guard of its own, so a second direct call replaces the
        /// cached root with a newly built one.
        /// </summary>
        private void FindMenu()
        {
            variableCollection = AllocateCommand("KVM Functions");
            // All seven items share the ConfigurationOnly regularity, zero for both numeric
            // arguments, the ProjectGrouping location, false and two empty strings. Only the label
            // and command name differ, and children appear in the order they are added.
            variableCollection.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("User 1 PC to L", "CallUserPc1ToLeft", AssignerRegularity.ConfigurationOnly, 0, 0, AssignerFunctionLocation.ProjectGrouping, false, "", "")));
            variableCollection.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("User 1 PC to R", "CallUserPc1ToRight", AssignerRegularity.ConfigurationOnly, 0, 0, AssignerFunctionLocation.ProjectGrouping, false, "", "")));
            variableCollection.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("User 2 PC to L", "CallUserPc2ToLeft", AssignerRegularity.ConfigurationOnly, 0, 0, AssignerFunctionLocation.ProjectGrouping, false, "", "")));
            variableCollection.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("User 2 PC to R", "CallUserPc2ToRight", AssignerRegularity.ConfigurationOnly, 0, 0, AssignerFunctionLocation.ProjectGrouping, false, "", "")));
            variableCollection.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Aux Screen to L", "CallAuxInputToLeft", AssignerRegularity.ConfigurationOnly, 0, 0, AssignerFunctionLocation.ProjectGrouping, false, "", "")));
            variableCollection.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Aux Screen to R", "CallAuxInputToRight", AssignerRegularity.ConfigurationOnly, 0, 0, AssignerFunctionLocation.ProjectGrouping, false, "", "")));
            variableCollection.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Ext KB & M to User PC 1", "CallKeyboardAndMouseToUserPc1", AssignerRegularity.ConfigurationOnly, 0, 0, AssignerFunctionLocation.ProjectGrouping, false, "", "")));
        }
    }
}
