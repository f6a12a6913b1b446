/*
 * Abstract group-selector base over InsertGroupSelector that reports an empty name for every group
 * and ignores effects-rack slot changes, so subclasses only add what they need on top.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.GroupHelpers;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    /// <summary>
    /// Base class for group selectors that manage Menu Items
    /// </summary>
    internal abstract class MenuItemLayoutActivityService : InsertGroupSelector
    {
        #region Constructors

        /// <summary>
        /// Being private, this constructor can only be reached by nested types; it passes null for
        /// all six base arguments.
        /// </summary>
        private MenuItemLayoutActivityService()
            : base(null, null, null, null, null, null)
        {
        }

        #endregion

        #region Implementaion

        protected override string GetGroupName(FunctionGroupSpecifier pathFunctionGroupSpecifier)
        {
            // The specifier is ignored, so every group gets an empty name.
            return string.Empty;
        }

        /// <summary>
        /// Slot changes are deliberately ignored.
        /// </summary>
        protected override void SlotChanged(FunctionGroupSpecifier insertFunctionGroupSpecifier,
            EffectsRackSlotIdValueEventArgs rackSlotId)
        {
            // Do nothing
        }

        #endregion
    }
}
