namespace PRIRORA.GraphicsAssignerLib.SoftKeys
{
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.SoftKeysAssignerArgs;

    /// <summary>
    /// An assigner function to allow swap of an existing soft key
    /// </summary>
    public class SoftKeySwapperAssignerFunction : AssignerFunction
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SoftKeySwapperAssignerFunction"/> class.
        /// </summary>
        /// <param name="functionId">
        /// The function id.
        /// </param>
        public SoftKeySwapperAssignerFunction(FunctionId functionId)
            : base(
                functionId, 
                DisplayAs.DisplayAsSoftKeyRequestReplacement, 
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
            var swapEvent = e as SoftKeyRequestSwapValueEventArgs;
            if (swapEvent != null)
            {
                // A swap is routed through the manager, which calls back into each registered
                // replacer.
                SoftKeyFunctionGroupManager.TheInstance.ReplaceFunction(swapEvent.Group, swapEvent.Index, swapEvent.NewFunction);
            }
        }
    }
}
