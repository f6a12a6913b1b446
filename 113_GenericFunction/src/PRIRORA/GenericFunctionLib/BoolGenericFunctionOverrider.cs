namespace PRIRORA.GenericFunctionLib
{
    /// <summary>
    ///     Defines a function for being restricted.
    /// </summary>
    public class BoolGenericFunctionOverrider : FunctionOverrider
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="BoolGenericFunctionOverrider" /> class.
        /// </summary>
        /// <param name="functionToOverride">
        ///     The function to override.
        /// </param>
        /// <param name="overrideState">
        ///     State of the override.
        /// </param>
        /// <param name="diagLabel">
        ///     Text describing the diagnostic.
        /// </param>
        public BoolGenericFunctionOverrider(OverridableBoolGenericFunction functionToOverride, bool overrideState, string diagLabel)
            : base(diagLabel)
        {
            this.functionToOverride = functionToOverride;
            this.overrideState = overrideState;
        }

        /// <summary>
        ///     Activates the restriction.
        /// </summary>
        protected override void ActivateRestriction()
        {
            // Called once, when the source count goes from zero to one.
            functionToOverride.SetOverrideState(overrideState);
        }

        /// <summary>
        ///     Deactivates the restriction specified by ApplyRestriction().
        /// </summary>
        protected override void DeactivateRestriction()
        {
            // Null clears the override. Called only once no sources remain.
            functionToOverride.SetOverrideState(null);
        }

        #region Private members

        /// <summary>
        ///     Function to be overwritten.
        /// </summary>
        private readonly OverridableBoolGenericFunction functionToOverride;

        /// <summary>
        ///     State of the override.
        /// </summary>
        private readonly bool overrideState;
        #endregion
    }
}
