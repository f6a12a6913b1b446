namespace GraphicsAssigner
{
    using PRIRORA.GraphicsAssignerLib.GroupHelpers;

    /// <summary>
    /// Functions to control use of Insert functiongroups.
    /// </summary>
    internal abstract class InsertFunctions : InsertGroupSelector
    {
        /// <summary>
        /// Prevents a default instance of the <see cref="InsertFunctions"/> class from being created.
        /// </summary>
        private InsertFunctions()
            : base(null, null, null, null, null, null)
        {
        }

        /// <summary>
        /// Name of the FunctionGroup.
        /// </summary>
        /// <param name="pathFunctionGroupSpecifier">
        /// </param>
        /// <returns>
        /// An empty name.
        /// </returns>
        protected override string GetGroupName(PRIRORA.AssignerGroups.FunctionGroupSpecifier pathFunctionGroupSpecifier)
        {
            // An empty name is not null, so ApplyGroup would not fall back to blank for it.
            return string.Empty;
        }
        
        /// <summary>
        /// Called when an insert effect FunctionId path has been updated and the insert functiongroup needs to be changed.
        /// </summary>
        /// <param name="insertFunctionGroupSpecifier">
        /// The insert FunctionGroupSpecifier that has been updated
        /// </param>
        /// <param name="rackSlotId">
        /// new FunctionId of the peer rack slot at that path
        /// </param>
        protected override void SlotChanged(PRIRORA.AssignerGroups.FunctionGroupSpecifier insertFunctionGroupSpecifier, PRIRORA.NetworkTypes.EffectsRackSlotIdValueEventArgs rackSlotId)
        {
        }
    }
}
