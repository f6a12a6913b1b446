/*
 * Builds the KVM Functions menu tree once, on the first read of KvmFunctionsBranch, and returns
 * that same cached node on every later read. The build runs under syncLock, so two first readers
 * cannot both build it. The tree has three user branches for PaneLoad regulars 1 to 3, and each
 * branch holds seven switch items made by CreateSwitchNode.
 */
namespace ViewModel
{
    using PRIRORA.NetworkTypes;
    using PRIRORA.UIFramework;
    using SoftKeyFunctionMenuItem = PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem;

    /// <summary>
    /// Builds the KVM functions menu tree
    /// </summary>
    internal sealed class ProjectTypeBookmarkConverter : ContextFactoryBookmarkConverter
    {
        /// <summary>
        /// Guards the lazy build and the read of kvmFunctionsBranch.
        /// </summary>
        private readonly object syncLock = new object();
        /// <summary>
        /// Stays null until the first read of the property; it is never reset after that.
        /// </summary>
        private MenuListNode kvmFunctionsBranch;

        public MenuListNode KvmFunctionsBranch
        {
            get
            {
                lock (syncLock)
                {
                    // Only the first reader builds the tree; every later read returns the cached
                    // node.
                    if (kvmFunctionsBranch == null)
                    {
                        BuildKvmFunctionsBranch();
                    }

                    return kvmFunctionsBranch;
                }
            }
        }

        /// <summary>
        /// The function name is built from the source and destination, so "UserPc1" and "Left" give
        /// "CallUserPc1ToLeft". The label is passed twice, as the item text and as the last
        /// argument.
        /// </summary>
        private FunctionMenuListNode CreateSwitchNode(AssignerRegularity regularity, int regular, string source, string destination, string label)
        {
            return new FunctionMenuListNode(
                new SoftKeyFunctionMenuItem(
                    label,
                    "Call" + source + "To" + destination,
                    regularity,
                    regular,
                    0,
                    AssignerFunctionLocation.ControlRoom,
                    false,
                    null,
                    null,
                    label));
        }

        private MenuListNode CreateUserBranch(string userName, AssignerRegularity regularity, int regular)
        {
            var userBranch = PublishAssembly(userName);

            userBranch.AddChild(CreateSwitchNode(regularity, regular, "UserPc1", "Left", userName + ": PC1 to L"));
            userBranch.AddChild(CreateSwitchNode(regularity, regular, "UserPc1", "Right", userName + ": PC1 to R"));
            userBranch.AddChild(CreateSwitchNode(regularity, regular, "UserPc2", "Left", userName + ": PC2 to L"));
            userBranch.AddChild(CreateSwitchNode(regularity, regular, "UserPc2", "Right", userName + ": PC2 to R"));
            userBranch.AddChild(CreateSwitchNode(regularity, regular, "AuxInput", "Left", userName + ": Aux to L"));
            userBranch.AddChild(CreateSwitchNode(regularity, regular, "AuxInput", "Right", userName + ": Aux to R"));
            // The last item reverses the pattern: the keyboard and mouse go to PC1 rather than to
            // a side.
            userBranch.AddChild(CreateSwitchNode(regularity, regular, "KeyboardAndMouse", "UserPc1", userName + ": Ext KB & M to PC1"));

            return userBranch;
        }

        private void BuildKvmFunctionsBranch()
        {
            // The field is assigned first. The property reads on the next lines re-enter the lock
            // on the same thread, which the lock allows, and they return this node instead of
            // building again.
            kvmFunctionsBranch = PublishAssembly("KVM Functions");
            KvmFunctionsBranch.AddChild(CreateUserBranch("User 1", AssignerRegularity.PaneLoad, 1));
            KvmFunctionsBranch.AddChild(CreateUserBranch("User 2", AssignerRegularity.PaneLoad, 2));
            KvmFunctionsBranch.AddChild(CreateUserBranch("User 3", AssignerRegularity.PaneLoad, 3));
        }
    }
}
