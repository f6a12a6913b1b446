namespace PRIRORA.GraphicsAssignerLib.SoftKeys
{
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.SoftKeysAssignerArgs;

    /// <summary>
    /// An assigner function to allow rename of an existing soft key
    /// </summary>
    public class SoftKeyRenameAssignerFunction : AssignerFunction
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SoftKeyRenameAssignerFunction"/> class.
        /// </summary>
        /// <param name="functionId">
        /// The function id.
        /// </param>
        public SoftKeyRenameAssignerFunction(FunctionId functionId)
            : base(
                functionId, 
                DisplayAs.DisplayAsSoftKeyRequestRename, 
                null, 
                InputValidity.InputValid, 
                OutputValidity.OutputInvalid, 
                DisplayUnits.DisplayUnitsUnknown, 
                LedColourType.NotSet, 
                true)
        {
        }

        /// <summary>
        /// Model behavior upon receiving an AssignerArg
        /// </summary>
        /// <param name="e">
        /// The Assigner Event Argument
        /// </param>
        protected override void Input(ValueEventArgs e)
        {
            // Other argument types are ignored without any trace.
            var renameEvent = e as SoftKeyRequestRenameValueEventArgs;
            if (renameEvent != null)
            {
                // The rename goes through the shared manager singleton, so it reaches every
                // registered replacer for the group.
                SoftKeyFunctionGroupManager.TheInstance.RenameFunctionSlot(renameEvent.Group, renameEvent.Index, renameEvent.NewName);
            }
        }
    }
}
