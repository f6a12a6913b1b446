/*
 * Lazily builds and caches a "KVM Functions" menu branch. It holds three user nodes, each with
 * seven soft-key items that route PCs or an aux input to left or right, or route an external
 * keyboard and mouse to PC1. Every item uses KvmUser regularity with the user's number as its
 * regular and the Event location. The branch is built once, under a lock, on first access to
 * KvmFunctionsBranch.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
    /// <summary>
    /// KVM call functions.
    /// </summary>
    internal class PathQueueDatabaseEditor : PathSettingsDatabaseEditor
    {
        private MenuListNode childNode;
        private readonly object syncRoot = new object();

        public PathQueueDatabaseEditor()
        {

        }

        /// <summary>
        /// KVM console tree node
        /// </summary>
        public MenuListNode KvmFunctionsBranch
        {
            get
            {
                // The lock makes the first concurrent readers share a single build.
                lock (syncRoot)
                {
                    if (childNode == null)
                    {
                        InitNode();
                    }

                    return childNode;
                }
            }
        }

        /// <summary>
        /// Assigning childNode first matters. The following lines read KvmFunctionsBranch, which
        /// re-enters the lock on the same thread and returns the field now that it is non-null.
        /// Without that assignment, the getter would call InitNode again without end.
        /// </summary>
        private void InitNode()
        {
            childNode = IncreaseAssembly("KVM Functions");
            KvmFunctionsBranch.AddChild(BuildUserNode("User 1", AssignerRegularity.KvmUser, 1));
            KvmFunctionsBranch.AddChild(BuildUserNode("User 2", AssignerRegularity.KvmUser, 2));
            KvmFunctionsBranch.AddChild(BuildUserNode("User 3", AssignerRegularity.KvmUser, 3));
        }

        /// <summary>
        /// Each item's label is prefixed with userName, and the regular ties the item to that user.
        /// For ("User 2", KvmUser, 2), the first item is "User 2: PC1 to L" with regular 2.
        /// </summary>
        private MenuListNode BuildUserNode(string userName, AssignerRegularity regularity, int regular)
        {
            MenuListNode result = IncreaseAssembly(userName);
            result.AddChild(new FunctionMenuListNode(
                new SoftKeyFunctionMenuItem(userName + ": PC1 to L", "CallUserPc1ToLeft", regularity, regular, 0,
                                            AssignerFunctionLocation.Event, false, null, null, null)));

            result.AddChild(new FunctionMenuListNode(
                new SoftKeyFunctionMenuItem(userName + ": PC1 to R", "CallUserPc1ToRight", regularity, regular, 0,
                                            AssignerFunctionLocation.Event, false, null, null, null)));

            result.AddChild(new FunctionMenuListNode(
                new SoftKeyFunctionMenuItem(userName + ": PC2 to L", "CallUserPc2ToLeft", regularity, regular, 0,
                                            AssignerFunctionLocation.Event, false, null, null, null)));

            result.AddChild(new FunctionMenuListNode(
                new SoftKeyFunctionMenuItem(userName + ": PC2 to R", "CallUserPc2ToRight", regularity, regular, 0,
                                            AssignerFunctionLocation.Event, false, null, null, null)));

            result.AddChild(new FunctionMenuListNode(
                new SoftKeyFunctionMenuItem(userName + ": Aux to L", "CallAuxInputToLeft", regularity, regular, 0,
                                            AssignerFunctionLocation.Event, false, null, null, null)));

            result.AddChild(new FunctionMenuListNode(
                new SoftKeyFunctionMenuItem(userName + ": Aux to R", "CallAuxInputToRight", regularity, regular, 0,
                                            AssignerFunctionLocation.Event, false, null, null, null)));

            result.AddChild(new FunctionMenuListNode(
                new SoftKeyFunctionMenuItem(userName + ": Ext KB & M to PC1", "CallKeyboardAndMouseToUserPc1", regularity, regular, 0,
                                            AssignerFunctionLocation.Event, false, null, null, null)));

            return result;
        }
    }
}
