/*
 * Builds the KVM Functions menu tree once and keeps it. The KvmFunctionsBranch getter runs
 * BuildKvmFunctions on first access under a lock, and later reads return the stored node. The tree
 * is a root node with three user nodes, User 1 to User 3, each built by CreateUserPcNode. Each
 * user node holds seven soft-key items that share the PcToSs regularity and carry the user's
 * number as their regular.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel
{
    internal class DomainSitePartitionOptions : FileAttributePartitionOptions
    {
        /// <summary>
        /// KVM Functions menu.
        /// </summary>
        private MenuListNode kvmFunctionsBranch;

        /// <summary>
        /// An instance of the KVM Functions menu.
        /// </summary>
        public MenuListNode KvmFunctionsBranch
        {
            get
            {
                // The lock makes the null check and the build one step, so two threads reading the
                // property at once build the tree only once.
                lock (syncLock)
                {
                    if (kvmFunctionsBranch == null)
                        BuildKvmFunctions();

                    return kvmFunctionsBranch;
                }
            }
        }

        /// <summary>
        /// Construct
        /// </summary>
        public DomainSitePartitionOptions()
        {
        }
        /// <summary>
        /// This field initializer runs before any constructor body even though it is declared after
        /// the constructor, so the lock object exists before the property is first read.
        /// </summary>
        private readonly object syncLock = new object();

        /// <summary>
        /// Configure root KVM Functions menu.
        /// </summary>
        private void BuildKvmFunctions()
        {
            //build
            kvmFunctionsBranch = DisposeAssembly("KVM Functions");

            // These lines read the property while the getter still holds the lock. C# locks are
            // re-entrant for the same thread and the field is already set, so the getter returns
            // the node without building again.
            KvmFunctionsBranch.AddChild(CreateUserPcNode("User 1", AssignerRegularity.PcToSs, 1));
            KvmFunctionsBranch.AddChild(CreateUserPcNode("User 2", AssignerRegularity.PcToSs, 2));
            KvmFunctionsBranch.AddChild(CreateUserPcNode("User 3", AssignerRegularity.PcToSs, 3));
        }

        /// <summary>
        /// Return node for PC function selection.
        /// </summary>
        /// <param name="label">User PC label (e.g. User 2).</param>
        /// <param name="regularity">Regularity.</param>
        /// <param name="regular">Portal (e.g. 2).</param>
        /// <returns>KVM Menu node.</returns>
        private MenuListNode CreateUserPcNode(string label, AssignerRegularity regularity, int regular)
        {
            MenuListNode userNode = DisposeAssembly(label);

            // All seven items use the same regularity and regular and differ only in label suffix
            // and function name; for User 2 with regular 2 the first item reads User 2: PC1 to L
            // with regular 2.
            userNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(label + ": PC1 to L", "CallUserPc1ToLeft", regularity, regular)));
            userNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(label + ": PC1 to R", "CallUserPc1ToRight", regularity, regular)));
            userNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(label + ": PC2 to L", "CallUserPc2ToLeft", regularity, regular)));
            userNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(label + ": PC2 to R", "CallUserPc2ToRight", regularity, regular)));
            userNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(label + ": Aux to L", "CallAuxInputToLeft", regularity, regular)));
            userNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(label + ": Aux to R", "CallAuxInputToRight", regularity, regular)));
            userNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(label + ": Ext KB & M to PC1", "CallKeyboardAndMouseToUserPc1", regularity, regular)));

            return userNode;
        }
    }
}
