namespace GraphicsAssigner
{
    using System;

    using PRIRORA.AssignerGroups;
    using PRIRORA.GraphicsAssignerLib.GroupHelpers;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// An abstract class that represents a group that connects the
    /// currently selected rack slot Id from the <see cref="AssignerControlLocation.EffectsRackSlot"/> of a
    /// <see cref="FunctionGroup"/> to a <see cref="FunctionGroup"/> to which it is effecting.
    /// </summary>
    internal abstract class OptionsTableDirectoryManager : InsertGroupSelector
    {
        /// <summary>
        /// Prevents a default instance of the <see cref="OptionsTableDirectoryManager"/> class from being created.
        /// </summary>
        private OptionsTableDirectoryManager()
            : base(null, null, null, null, null, null)
        {
        }

        /// <summary>
        /// The insert group selectable get group name.
        /// </summary>
        /// <param name="pathFunctionGroupSpecifier">
        /// The function group specifier.
        /// </param>
        /// <returns>
        /// The System.String.
        /// </returns>
        protected override string GetGroupName(FunctionGroupSpecifier pathFunctionGroupSpecifier)
        {
            // The group name is always empty and slot changes are ignored.
            return string.Empty;
        }

        /// <summary>
        /// The insert selectable slot changed.
        /// </summary>
        /// <param name="insertFunctionGroupSpecifier">
        /// The insert function group specifier.
        /// </param>
        /// <param name="rackSlotId">
        /// The effects rack slot id.
        /// </param>
        protected override void SlotChanged(FunctionGroupSpecifier insertFunctionGroupSpecifier, EffectsRackSlotIdValueEventArgs rackSlotId)
        {
        }
    }
}
