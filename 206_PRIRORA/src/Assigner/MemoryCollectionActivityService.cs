using PRIRORA.NetworkTypes;

namespace PRIRORA.Assigner
{
    /// <summary>
    /// Function without a function Id. It ignores any input from its controls and clears the
    /// touch state of its prepare data.
    /// </summary>
    internal class MemoryCollectionActivityService : AssignerLib.AssignerFunction
    {
        /// <summary>
        /// Create with the Id used for no function.
        /// </summary>
        internal MemoryCollectionActivityService()
            : base(AssignerLib.CommonFunctionIds.NoFunctionId, DisplayAs.IntError, null, InputValidity.Valid, OutputValidity.Invalid, DisplayUnits.Raw)
        {
            // nothing here
        }

        /// <summary>
        /// Input is dropped because no function is attached to receive it.
        /// </summary>
        protected internal override void Input(ValueEventArgs e) // from control
        {
            // do nothing
        }

        // Clear touch in the prepare data when we prepare.
        protected override void CollatePrepareData()
        {
            base.CollatePrepareData();
            // The base class builds the prepare data first, and only then is its touch state
            // cleared.
            ResetTouch(PrepareData);
        }

    }
}
