/*
 * Lazily builds and caches a "KVM Functions" menu with one node each for user mappings 1, 2 and 3.
 * Each node holds seven items that route a user's PC1, PC2 or Aux input to left or right, or send
 * the external keyboard and mouse to PC1. The KvmFunctionsBranch getter takes the nextHandler lock
 * and builds the tree once through ReduceOutline, and every later read returns the same node.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
    internal class DomainDictionaryConditionInfo : SelectionEventArgsConditionInfo
    {
        /// <summary>
        /// Cached root. It stays null until the first read of KvmFunctionsBranch.
        /// </summary>
        private MenuListNode currentWindow;
        private readonly object nextHandler = new object();

        public DomainDictionaryConditionInfo()
        {
        }

        /// <summary>
        /// Builds under the lock on first access. ReduceOutline reads this property again on the
        /// same thread, which works because a C# lock can be re-entered by the thread that holds
        /// it.
        /// </summary>
        public MenuListNode KvmFunctionsBranch
        {
            get
            {
                lock (nextHandler)
                {
                    if (currentWindow == null)
                    {
                        ReduceOutline();
                    }
                    return currentWindow;
                }
            }
        }

        /// <summary>
        /// currentWindow has to be assigned before the property reads below. Otherwise each read
        /// would find it null and call ReduceOutline again without end.
        /// </summary>
        private void ReduceOutline()
        {
            currentWindow = UnregisterRegistry("KVM Functions");

            // The user mapping regulars 1 to 3 are fixed here. Adding a user means adding another
            // line.
            KvmFunctionsBranch.AddChild(HidePlugin("User 1", AssignerRegularity.UserMapping, 1));
            KvmFunctionsBranch.AddChild(HidePlugin("User 2", AssignerRegularity.UserMapping, 2));
            KvmFunctionsBranch.AddChild(HidePlugin("User 3", AssignerRegularity.UserMapping, 3));
        }

        /// <summary>
        /// Builds a node named activeManager and prefixes every label with that name, for example
        /// "User 2: PC1 to L". Every item uses regularity wrapperSet, regular outputDisposed and
        /// index 0 with location RecentCalls.
        /// </summary>
        private MenuListNode HidePlugin(string activeManager, AssignerRegularity wrapperSet,
                                                 int outputDisposed)
        {
            MenuListNode d = UnregisterRegistry(activeManager);

            d.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(activeManager + ": PC1 to L",
                                                                            "CallUserPc1ToLeft",
                                                                            wrapperSet, outputDisposed, 0, AssignerFunctionLocation.RecentCalls,
                                                                            false)));
            d.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(activeManager + ": PC1 to R",
                                                                            "CallUserPc1ToRight",
                                                                            wrapperSet, outputDisposed, 0, AssignerFunctionLocation.RecentCalls,
                                                                            false)));
            d.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(activeManager + ": PC2 to L",
                                                                            "CallUserPc2ToLeft",
                                                                            wrapperSet, outputDisposed, 0, AssignerFunctionLocation.RecentCalls,
                                                                            false)));
            d.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(activeManager + ": PC2 to R",
                                                                            "CallUserPc2ToRight",
                                                                            wrapperSet, outputDisposed, 0, AssignerFunctionLocation.RecentCalls,
                                                                            false)));
            d.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(activeManager + ": Aux to L",
                                                                            "CallAuxInputToLeft",
                                                                            wrapperSet, outputDisposed, 0, AssignerFunctionLocation.RecentCalls,
                                                                            false)));
            d.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(activeManager + ": Aux to R",
                                                                            "CallAuxInputToRight",
                                                                            wrapperSet, outputDisposed, 0, AssignerFunctionLocation.RecentCalls,
                                                                            false)));
            d.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(activeManager + ": Ext KB & M to PC1",
                                                                            "CallKeyboardAndMouseToUserPc1",
                                                                            wrapperSet, outputDisposed, 0, AssignerFunctionLocation.RecentCalls,
                                                                            false)));
            return d;
        }
    }
}
