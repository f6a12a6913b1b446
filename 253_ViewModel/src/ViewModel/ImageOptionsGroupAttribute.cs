/*
 * Builds a "KVM Functions" menu on first access and caches it. The menu holds three user nodes for
 * ProductionUsersPortion regulars 1 to 3. Each user node has seven soft-key items: PC1, PC2 or the
 * aux input to L or R, and the external keyboard and mouse to PC1.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
    internal class ImageOptionsGroupAttribute : PageInvokerGroupAttribute
    {
        private MenuListNode kvmFunctionsNode;
        private readonly object syncRoot = new object();

        /// <summary>
        /// Built lazily under syncRoot, so concurrent first reads build the branch once and all
        /// receive the same node.
        /// </summary>
        public MenuListNode KvmFunctionsBranch
        {
            get
            {
                lock (syncRoot)
                {
                    if (null == kvmFunctionsNode)
                    {
                        BuildKvmFunctions();
                    }

                    return kvmFunctionsNode;
                }
            }
        }

        /// <summary>
        /// The field must be set before the AddChild calls. Those calls go through
        /// KvmFunctionsBranch, which re-enters the lock on the same thread and would call
        /// BuildKvmFunctions again if the field were still null.
        /// </summary>
        private void BuildKvmFunctions()
        {
            kvmFunctionsNode = ExtractAction("KVM Functions");

            KvmFunctionsBranch.AddChild(BuildUserNode("User 1", AssignerRegularity.ProductionUsersPortion, 1));
            KvmFunctionsBranch.AddChild(BuildUserNode("User 2", AssignerRegularity.ProductionUsersPortion, 2));
            KvmFunctionsBranch.AddChild(BuildUserNode("User 3", AssignerRegularity.ProductionUsersPortion, 3));
        }

        /// <summary>
        /// Every caption starts with the user name, for example "User 2: PC1 to L". All items share
        /// the same regularity, regular and location, and no settings caption is passed.
        /// </summary>
        private MenuListNode BuildUserNode(string userName, AssignerRegularity regularity,
            int regular)
        {
            MenuListNode node_ = ExtractAction(userName);

            node_.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(userName + ": PC1 to L",
                "CallUserPc1ToLeft", regularity, regular, 0, AssignerFunctionLocation.Nav1Ch4Slots5To8,
                false)));
            node_.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(userName + ": PC1 to R",
                "CallUserPc1ToRight", regularity, regular, 0,
                AssignerFunctionLocation.Nav1Ch4Slots5To8, false)));
            node_.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(userName + ": PC2 to L",
                "CallUserPc2ToLeft", regularity, regular, 0,
                AssignerFunctionLocation.Nav1Ch4Slots5To8, false)));
            node_.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(userName + ": PC2 to R",
                "CallUserPc2ToRight", regularity, regular, 0, AssignerFunctionLocation.Nav1Ch4Slots5To8,
                false)));
            node_.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(userName + ": Aux to L",
                "CallAuxInputToLeft", regularity, regular, 0,
                AssignerFunctionLocation.Nav1Ch4Slots5To8, false)));
            node_.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(userName + ": Aux to R",
                "CallAuxInputToRight", regularity, regular, 0,
                AssignerFunctionLocation.Nav1Ch4Slots5To8, false)));
            node_.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                userName + ": Ext KB & M to PC1", "CallKeyboardAndMouseToUserPc1", regularity,
                regular, 0, AssignerFunctionLocation.Nav1Ch4Slots5To8, false)));

            return node_;
        }
    }
}
