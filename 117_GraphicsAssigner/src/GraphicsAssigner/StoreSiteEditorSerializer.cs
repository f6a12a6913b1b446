/*
 * Defines an abstract InsertGroupSelector whose only constructor is private and passes nulls to
 * the base, so only types nested inside it can derive from it. Group names come back empty and
 * slot changes are ignored.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib.GroupHelpers;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    internal abstract class StoreSiteEditorSerializer : InsertGroupSelector
    {
        private StoreSiteEditorSerializer() : base(null, null, null, null, null, null)
        {
        }

        protected override string GetGroupName(FunctionGroupSpecifier pathFunctionGroupSpecifier)
        {
            return string.Empty;
        }

        protected override void SlotChanged(FunctionGroupSpecifier insertFunctionGroupSpecifier, EffectsRackSlotIdValueEventArgs rackSlotId)
        {
        }
    }
}
