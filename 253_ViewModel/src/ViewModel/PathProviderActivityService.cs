/*
 * Lazily builds a "KVM Functions" menu tree with three user sub-branches, each holding seven KVM
 * routing soft-key functions, and returns the same cached node from KvmFunctionsBranch. The getter
 * locks syncRoot and calls BuildKvmBranch only while the field is null.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
    internal class PathProviderActivityService : DriveActivityService
    {
        private MenuListNode kvmBranch = null;

        private readonly object syncRoot = new object();

        // ------------------------------ Ctor -------------------------------
        
        public PathProviderActivityService()
        {}


        // ------------------------------ Properties ------------------------------
        
        /// <summary>
        /// Menu branch for selecting a KVM user function.
        /// </summary>
        public MenuListNode KvmFunctionsBranch
        {
            get
            {
                // C# locks are reentrant on the same thread, which matters because BuildKvmBranch
                // reads this getter again while the lock is still held.
                lock (syncRoot)
                {
                    // Initialize the root KVM branch if necessary
                    if (kvmBranch == null)
                    {
                        BuildKvmBranch();
                    }
                    // Always return the pre-made KVM branch
                    return kvmBranch;
                }
            }
        }

        // ------------------------------ Methods ------------------------------

        private void BuildKvmBranch()
        {
            // The field must be assigned before the AddChild calls below. They go through
            // KvmFunctionsBranch, and while the field is still null the getter would call
            // BuildKvmBranch again, recursing without end.
            kvmBranch = FormatToolbox("KVM Functions");
            // The user numbers 1 to 3 become each sub-branch's item value, so every item under
            // "User 1" targets KVM user 1.
            KvmFunctionsBranch.AddChild(
                BuildUserBranch("User 1", AssignerRegularity.Kvm, 1));
            KvmFunctionsBranch.AddChild(BuildUserBranch("User 2", AssignerRegularity.Kvm,
                2));
            KvmFunctionsBranch.AddChild(BuildUserBranch("User 3", AssignerRegularity.Kvm,
                3));
        }

        private MenuListNode BuildUserBranch(
            string userName, 
            AssignerRegularity regularity, int userNumber)
        {
            // Each item's label starts with the user name. For example, user 2 gets "User 2: PC1
            // to L" with value 2, videoId 0, the Event location and no category header.
            MenuListNode userNode = FormatToolbox(userName);


            userNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(userName+ ": PC1 to L",
                "CallUserPc1ToLeft", regularity, userNumber, 0,
                AssignerFunctionLocation.Event, false)));

            userNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(userName + ": PC1 to R",
                "CallUserPc1ToRight", regularity, userNumber, 0,
                AssignerFunctionLocation.Event, false)));

            userNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(userName + ": PC2 to L",
                "CallUserPc2ToLeft", regularity, userNumber, 0,
                AssignerFunctionLocation.Event, false)));

            userNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(userName + ": PC2 to R",
                "CallUserPc2ToRight", regularity, userNumber, 0,
                AssignerFunctionLocation.Event, false)));

            userNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(userName + ": Aux to L",
                "CallAuxInputToLeft", regularity, userNumber, 0,
                AssignerFunctionLocation.Event, false)));

            userNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(userName + ": Aux to R",
                "CallAuxInputToRight", regularity, userNumber, 0,
                AssignerFunctionLocation.Event, false)));

            userNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(userName + ": Ext KB & M to PC1",
                "CallKeyboardAndMouseToUserPc1", regularity, userNumber, 0,
                AssignerFunctionLocation.Event, false)));

            return userNode;
        }
    }
}
