/*
 * Lazily builds and caches a "KVM Functions" menu tree of soft key functions. The first read of
 * KvmFunctionsBranch takes the lock and calls BuildKvmFunctions, which creates the root stub and
 * adds one stub per user, each holding seven switch items. Later reads return the cached tree.
 */
using PRIRORA.NetworkTypes;
using UI = PRIRORA.UIConfig;
using PRIRORA.UIFramework;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.GUIUtils.Appearance;
using PRIRORA.UtilsLib;

namespace ViewModel
{
    /// <summary>
    /// Aspect service condition set
    /// </summary>
    internal sealed class AspectServiceConditionSet : FunctionCollectionConditionSet
    {

        /// <summary>
        /// Root of the cached tree; stays null until the first KvmFunctionsBranch read builds it.
        /// </summary>
        MenuListNode kvmFunctions;
        readonly object syncRoot = new object();

        public AspectServiceConditionSet()
        {
        }

        /// <summary>
        /// KVM soft key functions menu child
        /// </summary>
        public MenuListNode KvmFunctionsBranch
        {
            get
            {
                // The lock makes concurrent first reads build the tree only once;
                // BuildKvmFunctions reads this property again on the same thread, which works
                // because C# locks are reentrant.
                lock (syncRoot)
                {
                    if (kvmFunctions == null)
                    {
                        BuildKvmFunctions();
                    }
                    return kvmFunctions;
                }
            }
        }

        private FunctionMenuListNode CreateKvmSwitchNode(AssignerRegularity regularity, int regular, string source, string destination, string name)
        {
            // The function name is built from the two endpoints, so source UserPc2 and destination
            // Right give CallUserPc2ToRight; name is passed as both the first and the last
            // constructor argument.
            return new FunctionMenuListNode(new SoftKeyFunctionMenuItem(name, "Call"+source+"To"+destination, regularity, regular, 0, AssignerFunctionLocation.SoftKeyFunction, false, null, null, name));
        }

        private MenuListNode CreateUserKvmStub(string userName, AssignerRegularity regularity, int regular)
        {
            // All seven children of one user stub share the same regularity and regular, so user
            // 2's items all carry UserKeys and 2 and differ only in function name and label.
            MenuListNode userStub = FunctionCollectionConditionSet.AttachStub(userName);
            userStub.AddChild(CreateKvmSwitchNode(regularity, regular, "UserPc1", "Left", userName + ": PC1 to L"));
            userStub.AddChild(CreateKvmSwitchNode(regularity, regular, "UserPc1", "Right", userName + ": PC1 to R"));
            userStub.AddChild(CreateKvmSwitchNode(regularity, regular, "UserPc2", "Left", userName + ": PC2 to L"));
            userStub.AddChild(CreateKvmSwitchNode(regularity, regular, "UserPc2", "Right", userName + ": PC2 to R"));
            userStub.AddChild(CreateKvmSwitchNode(regularity, regular, "AuxInput", "Left", userName + ": Aux to L"));
            userStub.AddChild(CreateKvmSwitchNode(regularity, regular, "AuxInput", "Right", userName + ": Aux to R"));
            userStub.AddChild(CreateKvmSwitchNode(regularity, regular, "KeyboardAndMouse", "UserPc1", userName + ": Ext KB & M to PC1"));

            return userStub;
        }

        private void BuildKvmFunctions()
        {
            // kvmFunctions must be assigned before KvmFunctionsBranch is read below, or the getter
            // would see null and call this method again without end.
            kvmFunctions = FunctionCollectionConditionSet.AttachStub("KVM Functions");
            
            KvmFunctionsBranch.AddChild(CreateUserKvmStub("User 1", AssignerRegularity.UserKeys, 1));
            KvmFunctionsBranch.AddChild(CreateUserKvmStub("User 2", AssignerRegularity.UserKeys, 2));
            KvmFunctionsBranch.AddChild(CreateUserKvmStub("User 3", AssignerRegularity.UserKeys, 3));
            
        }
    }
}
