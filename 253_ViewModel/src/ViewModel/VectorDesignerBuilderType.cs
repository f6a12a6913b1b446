/*
 * Builds a flat "KVM Functions" menu of seven items on first use and caches it. The items route
 * two user PCs and an aux screen to left or right, plus an external keyboard and mouse to user PC
 * 1. KvmFunctionsBranch calls InitializationPass only while the cached root is null, then keeps
 * returning the same node. Every item uses the MenuSelect category and zero for both numeric
 * arguments. Each item is placed at the Hard location rather than Soft or Both, and passes false
 * as the flag with no trailing string. None of the items has sub-branches.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel
{
    internal class VectorDesignerBuilderType : MenuProviderBuilderType
    {
        /// <summary>
        /// Cached root; it stays null until KvmFunctionsBranch is first read.
        /// </summary>
        private MenuListNode _containerInstance;

        public VectorDesignerBuilderType()
            : base()
        {
        }

        /// <summary>
        /// The null check is the only guard against rebuilding, because InitializationPass itself
        /// replaces the root unconditionally.
        /// </summary>
        public MenuListNode KvmFunctionsBranch
            {
                get
                {
                    if (_containerInstance == null){InitializationPass();}
                    return _containerInstance;
                }
            }

        /// <summary>
        /// Each call creates a new root and seven new items, so it must run at most once per
        /// instance for the getter to hand out a stable tree.
        /// </summary>
        void InitializationPass()
            {
                _containerInstance = SortCondition("KVM Functions");
                // The items come in left/right pairs for User 1, User 2 and the aux screen, added
                // in that order before the keyboard and mouse item.
                _containerInstance.AddChild(
                            new FunctionMenuListNode(
                                new SoftKeyFunctionMenuItem(
                                "User 1 PC to L",
                                "CallUserPc1ToLeft",
                                AssignerRegularity.MenuSelect,
                                0,
                                0,
                                AssignerFunctionLocation.Hard,
                                false)));
                _containerInstance.AddChild(
                            new FunctionMenuListNode(
                                new SoftKeyFunctionMenuItem(
                                "User 1 PC to R",
                                "CallUserPc1ToRight",
                                AssignerRegularity.MenuSelect,
                                0,
                                0,
                                AssignerFunctionLocation.Hard,
                                false)));
                _containerInstance.AddChild(
                            new FunctionMenuListNode(
                            new SoftKeyFunctionMenuItem(
                            "User 2 PC to L", 
                            "CallUserPc2ToLeft",
                            AssignerRegularity.MenuSelect,
                            0,
                            0,
                            AssignerFunctionLocation.Hard,
                            false)));
                _containerInstance.AddChild(
                            new FunctionMenuListNode(
                                new SoftKeyFunctionMenuItem(
                                "User 2 PC to R", 
                                "CallUserPc2ToRight", 
                                AssignerRegularity.MenuSelect, 
                                0, 
                                0,
                                AssignerFunctionLocation.Hard,
                                false)));
                _containerInstance.AddChild(
                            new FunctionMenuListNode(
                            new SoftKeyFunctionMenuItem(
                            "Aux Screen to L", 
                            "CallAuxInputToLeft",
                            AssignerRegularity.MenuSelect, 
                            0, 
                            0, 
                            AssignerFunctionLocation.Hard,
                            false)));
                _containerInstance.AddChild(
                            new FunctionMenuListNode(
                                new SoftKeyFunctionMenuItem(
                                "Aux Screen to R", 
                                "CallAuxInputToRight",
                                AssignerRegularity.MenuSelect, 
                                0, 
                                0,
                                AssignerFunctionLocation.Hard,
                                false)));
                // This is the only item that is not part of a left/right pair, and it targets user
                // PC 1 only.
                _containerInstance.AddChild(
                            new FunctionMenuListNode(
                                new SoftKeyFunctionMenuItem(
                                "Ext KB & M to User PC 1", 
                                "CallKeyboardAndMouseToUserPc1",
                                AssignerRegularity.MenuSelect,
                                0, 
                                0, 
                                AssignerFunctionLocation.Hard,
                                false)));
            }
    }
}
