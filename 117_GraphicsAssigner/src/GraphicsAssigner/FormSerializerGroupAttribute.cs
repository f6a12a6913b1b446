using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib.GroupHelpers;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    /// <summary>
    /// A selector with no group name that ignores effects rack slot changes.
    /// </summary>
    abstract class FormSerializerGroupAttribute : InsertGroupSelector
    {
        /// <summary>
        /// It passes null for every base argument.
        /// </summary>
        private FormSerializerGroupAttribute()
            : base(null, null, null, null, null, null)
        {

        }

        /// <summary>
        /// Returns the group name to be displayed
        /// </summary>
        /// <param name="pathFunctionGroupSpecifier">The group from which to
        ///     retrieve the insert location.</param>
        protected override string GetGroupName(FunctionGroupSpecifier pathFunctionGroupSpecifier)
        {
            // An empty name means nothing is shown for any group.
            return string.Empty;
        }

        /// <summary>
        /// Receives the value of the rack slot id of effects processor.
        /// </summary>
        protected override void SlotChanged(
            FunctionGroupSpecifier insertFunctionGroupSpecifier,
            EffectsRackSlotIdValueEventArgs rackSlotId)
        {
        }
    }
}
