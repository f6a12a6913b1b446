namespace GraphicsAssigner
{
    using PRIRORA.AssignerGroups;
    using PRIRORA.AssignerLib;
    using PRIRORA.AssignerLib.FunctionLibraries;
    using PRIRORA.AssignerLib.GroupManager;
    using PRIRORA.GraphicsAssignerLib.GroupHelpers;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Abstract class for common code between All Full, All Insert, Path, Routing and Any Input group functions.
    /// </summary>
    internal abstract class DialogConverterActivityQueue : InsertGroupSelector
    {
        /// <summary>
        /// Private constructor that passes nulls to the base; the abstract class has no other
        /// constructor shown.
        /// </summary>
        private DialogConverterActivityQueue() : base(null, null, null, null, null, null)
        {
        }

        /// <summary>
        /// Gets the new group name.
        /// </summary>
        /// <param name="pathFunctionGroupSpecifier">
        /// The <see cref="FunctionGroupSpecifier"/> of the new group.
        /// </param>
        /// <returns>
        /// The new group name.
        /// </returns>
        protected override string GetGroupName(FunctionGroupSpecifier pathFunctionGroupSpecifier)
        {
            // Every derived group gets an empty name from this base.
            return string.Empty;
        }

        /// <summary>
        /// Slot has changed.
        /// </summary>
        /// <param name="insertFunctionGroupSpecifier">
        /// The <see cref="FunctionGroupSpecifier"/> of the insert that has been changed.
        /// </param>
        /// <param name="rackSlotId">
        /// The <see cref="EffectsRackSlotId"/> of the new effects rack slot.
        /// </param>
        protected override void SlotChanged(
            FunctionGroupSpecifier insertFunctionGroupSpecifier,
            EffectsRackSlotIdValueEventArgs rackSlotId)
        {
        }
    }
}
