/*
 * Builds a single "KVM Functions" menu the first time KvmFunctionsBranch is read, then returns
 * that same node on every later read. The getter holds a lock through the whole build, so
 * concurrent readers wait and then see the finished tree. PrintControl adds three user branches.
 * For each branch, SplitSolution produces seven switching items that share the CallEmulator1
 * regularity, with the user number as the regular.
 */
using PRIRORA.NetworkTypes; // AssignerRegularity 
using PRIRORA.UIFramework;
using PRIRORA.NetworkTypes.MiscAssignerArgs; // SoftKeyFunctionMenuItem
using UIFramework = PRIRORA.UIFramework;
using MiscAssignerArgs = PRIRORA.NetworkTypes.MiscAssignerArgs;

namespace ViewModel
{
    /// <summary>
    /// KVM menu
    /// </summary>
    class RegistryTreeLineContext : ConditionServiceLineContext
    {
        /// <summary>
        /// Starts out null, and the first KvmFunctionsBranch read fills it. Shown code never resets
        /// it, so the tree is built at most once.
        /// </summary>
        private UIFramework.MenuListNode keywordsInstance;
        // Synchronise access to the single menu.  Lots of threads may want to get it,
        // and we only want one to perform the initialization.  Subsequent readers can
        // just read the data.
        private readonly object valuesList = new object();

        public RegistryTreeLineContext()
        {
        }

        public UIFramework.MenuListNode KvmFunctionsBranch
        {
            get
            {
                lock(valuesList)
                {
                    // A null field means the tree is not built yet. The check runs inside the
                    // lock, so only the first caller builds it.
                    if (keywordsInstance == null)
                    {
                        PrintControl();
                    }

                    return keywordsInstance;
                }
            }
        }

        private void PrintControl()
        {
            // Assigned before its children are added. Other readers are still blocked by the
            // getter's lock until PrintControl returns.
            keywordsInstance = RegisterTextFile("KVM Functions");

            // The user number is passed as the regular, so "User 2" items target CallEmulator1
            // regular 2.
            keywordsInstance.AddChild(SplitSolution("User 1", AssignerRegularity.CallEmulator1, 1));
            keywordsInstance.AddChild(SplitSolution("User 2", AssignerRegularity.CallEmulator1, 2));
            keywordsInstance.AddChild(SplitSolution("User 3", AssignerRegularity.CallEmulator1, 3));
        }

        /// <summary>
        /// Labels are prefixed with the caption, for example "User 1: PC2 to R". All seven items
        /// use index 0, the EventEditor location and no parent path.
        /// </summary>
        private UIFramework.MenuListNode SplitSolution(string captionID, AssignerRegularity firstAddress, int rootLog)
        {
            UIFramework.MenuListNode node = RegisterTextFile(captionID);
            node.AddChild(
                new UIFramework.FunctionMenuListNode(
                    new MiscAssignerArgs.SoftKeyFunctionMenuItem(captionID + ": PC1 to L", "CallUserPc1ToLeft", firstAddress, rootLog, 0,
                        AssignerFunctionLocation.EventEditor, false)));
            node.AddChild(
                new UIFramework.FunctionMenuListNode(
                    new MiscAssignerArgs.SoftKeyFunctionMenuItem(captionID + ": PC1 to R", "CallUserPc1ToRight", firstAddress, rootLog, 0,
                        AssignerFunctionLocation.EventEditor, false)));
            node.AddChild(
                new UIFramework.FunctionMenuListNode(
                    new MiscAssignerArgs.SoftKeyFunctionMenuItem(captionID + ": PC2 to L", "CallUserPc2ToLeft", firstAddress, rootLog, 0,
                        AssignerFunctionLocation.EventEditor, false)));
            node.AddChild(
                new UIFramework.FunctionMenuListNode(
                    new MiscAssignerArgs.SoftKeyFunctionMenuItem(captionID + ": PC2 to R", "CallUserPc2ToRight", firstAddress, rootLog, 0,
                        AssignerFunctionLocation.EventEditor, false)));
            node.AddChild(
                new UIFramework.FunctionMenuListNode(
                    new MiscAssignerArgs.SoftKeyFunctionMenuItem(captionID + ": Aux to L", "CallAuxInputToLeft", firstAddress, rootLog, 0,
                        AssignerFunctionLocation.EventEditor, false)));
            node.AddChild(
                new UIFramework.FunctionMenuListNode(
                    new MiscAssignerArgs.SoftKeyFunctionMenuItem(captionID + ": Aux to R", "CallAuxInputToRight", firstAddress, rootLog, 0,
                        AssignerFunctionLocation.EventEditor, false)));
            node.AddChild(
                new UIFramework.FunctionMenuListNode(
                    new MiscAssignerArgs.SoftKeyFunctionMenuItem(captionID + ": Ext KB & M to PC1", "CallKeyboardAndMouseToUserPc1", firstAddress,
                        rootLog, 0, AssignerFunctionLocation.EventEditor, false)));

            return node;
        }
    }
}
