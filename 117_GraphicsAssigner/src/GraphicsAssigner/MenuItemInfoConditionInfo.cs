/*
 * Abstract InsertGroupSelector subclass that passes six nulls to the base constructor. It returns
 * an empty group name for any specifier and does nothing when a slot changes.
 */
using System;
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib.GroupHelpers;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    internal abstract class MenuItemInfoConditionInfo : InsertGroupSelector
    {
        /// <summary>
        /// Because this constructor is private, only types nested inside this class can derive from
        /// it.
        /// </summary>
        private MenuItemInfoConditionInfo() : base(null, null, null, null, null, null)
        {
        }

        protected override string GetGroupName(FunctionGroupSpecifier pathFunctionGroupSpecifier)
        {
            return String.Empty;
        }

        protected override void SlotChanged(FunctionGroupSpecifier insertFunctionGroupSpecifier, EffectsRackSlotIdValueEventArgs rackSlotId)
        {
        }
    }
}
