/*
 * An abstract InsertGroupSelector whose group name is always empty and which ignores slot changes.
 * Its only constructor is private, so only nested types could derive from it.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib.GroupHelpers;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner {
    internal abstract class MenuItemScope : InsertGroupSelector {
        private MenuItemScope() : base(null, null, null, null, null, null)   {
        }

        protected override string GetGroupName(FunctionGroupSpecifier pathFunctionGroupSpecifier)  {
            return string.Empty;
        }

        protected override void SlotChanged(FunctionGroupSpecifier insertFunctionGroupSpecifier, 
            EffectsRackSlotIdValueEventArgs rackSlotId) {

        }
    }
}
