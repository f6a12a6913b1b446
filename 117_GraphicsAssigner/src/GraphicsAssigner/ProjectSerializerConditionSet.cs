/*
 * Supplies an abstract InsertGroupSelector whose group name is always empty and whose slot-change
 * notifications are ignored.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib.GroupHelpers;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    abstract class ProjectSerializerConditionSet : InsertGroupSelector
    {
        /// <summary>
        /// Because this constructor is private, only types nested inside this class can derive from
        /// it; every base argument is null.
        /// </summary>
        private ProjectSerializerConditionSet()
            : base(null, null, null, null, null, null)
        {
        }

        protected override string GetGroupName(FunctionGroupSpecifier iconFunctionGroupSpecifier)
        {
            return string.Empty;
        }

        protected override void SlotChanged(FunctionGroupSpecifier functionGroupSpecifier, EffectsRackSlotIdValueEventArgs theEventArgs)
        {
            // no-op.
        }
    }
}
