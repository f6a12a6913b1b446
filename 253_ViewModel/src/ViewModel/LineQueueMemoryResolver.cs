/*
 * Builds, on first request, a "KVM Functions" menu with three user submenus of seven console items
 * each, and returns the same tree on later reads. The KvmFunctionsBranch getter checks and builds
 * under syncLock, so the tree is built at most once per instance.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
    internal class LineQueueMemoryResolver : MenuItemAttributeMemoryResolver
    {
        private MenuListNode kvmFunctionsBranch;

        private readonly object syncLock = new object();

        public LineQueueMemoryResolver()
        {
        }

        public MenuListNode KvmFunctionsBranch
        {
            get
            {
                lock (syncLock)
                {
                    if (kvmFunctionsBranch == null)
                        BuildKvmFunctionsBranch();

                    return kvmFunctionsBranch;
                }
            }
        }

        private void BuildKvmFunctionsBranch()
        {
            // The field must be set before the property is read below. The getter re-enters
            // syncLock on the same thread, which Monitor allows, and finds the field set, so it
            // returns this node instead of starting the build again.
            kvmFunctionsBranch = DisposeBitmap("KVM Functions");
            KvmFunctionsBranch.AddChild(BuildUserBranch("User 1", AssignerRegularity.Regular68, 1));
            KvmFunctionsBranch.AddChild(BuildUserBranch("User 2", AssignerRegularity.Regular68, 2));
            KvmFunctionsBranch.AddChild(BuildUserBranch("User 3", AssignerRegularity.Regular68, 3));
        }

        /// <summary>
        /// Each item's label is prefixed with the user name, and each item is bound to the given
        /// regularity with userNumber as its first index. For example, "User 2" yields "User 2: PC1
        /// to L" on CallUserPc1ToLeft with index 2.
        /// </summary>
        private MenuListNode BuildUserBranch(string userName, AssignerRegularity regularity, int userNumber)
        {
            MenuListNode kvmMenuListNode = DisposeBitmap(userName);
            kvmMenuListNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(userName + ": PC1 to L", "CallUserPc1ToLeft", regularity, userNumber, 0, AssignerFunctionLocation.Console)));
            kvmMenuListNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(userName + ": PC1 to R", "CallUserPc1ToRight", regularity, userNumber, 0, AssignerFunctionLocation.Console)));
            kvmMenuListNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(userName + ": PC2 to L", "CallUserPc2ToLeft", regularity, userNumber, 0, AssignerFunctionLocation.Console)));
            kvmMenuListNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(userName + ": PC2 to R", "CallUserPc2ToRight", regularity, userNumber, 0, AssignerFunctionLocation.Console)));
            kvmMenuListNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(userName + ": Aux to L", "CallAuxInputToLeft", regularity, userNumber, 0, AssignerFunctionLocation.Console)));
            kvmMenuListNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(userName + ": Aux to R", "CallAuxInputToRight", regularity, userNumber, 0, AssignerFunctionLocation.Console)));
            kvmMenuListNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(userName + ": Ext KB & M to PC1", "CallKeyboardAndMouseToUserPc1", regularity, userNumber, 0, AssignerFunctionLocation.Console)));

            return kvmMenuListNode;
        }
    }
}
