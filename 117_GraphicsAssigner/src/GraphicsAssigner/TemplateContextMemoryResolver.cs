/*
 * Gives an empty group name for any specifier and does nothing when a slot changes. Its only
 * constructor is private and passes null for every base argument.
 */
using GraphicsAssigner;
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib.GroupHelpers;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace GraphicsAssigner
{
    internal abstract class TemplateContextMemoryResolver : InsertGroupSelector
    {

        private TemplateContextMemoryResolver()
            : base(null, null, null, null, null, null)
        {
        }

        protected override string GetGroupName(FunctionGroupSpecifier pathFunctionGroupSpecifier)
        {
            return string.Empty;
        }

        /// <summary>
        /// Slot changes are ignored.
        /// </summary>
        protected override void SlotChanged(FunctionGroupSpecifier insertFunctionGroupSpecifier,
            EffectsRackSlotIdValueEventArgs rackSlotId)
        {
           
        }
    }
}
