namespace PRIRORA.GenericFunctionLib
{
    /// <summary>
    ///     Class providing the implementation for BoolGenericFunctionForcer, a FunctionOverrider used for forcing
    ///     OverridableBoolGenericFunction to a given value.
    /// </summary>
    /// <seealso
    ///     cref="PRIRORA.GenericFunctionLib.FunctionOverrider" />
    public class BoolGenericFunctionForcer : FunctionOverrider
    {
        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="functionToOverride">
        ///     The function to override.
        /// </param>
        /// <param name="forcedState">
        ///     State of the forced.
        /// </param>
        /// <param name="diagLabel">
        ///     A diagnostic label.
        /// </param>
        public BoolGenericFunctionForcer(OverridableBoolGenericFunction functionToOverride, bool forcedState, string diagLabel)
            : base(diagLabel)
        {
            this.functionToOverride = functionToOverride;
            this.forcedState = forcedState;
        }

        protected override void ActivateRestriction()
        {
            // Only FunctionOverrider calls this, when the first source applies the force.
            functionToOverride.SetForcedState(forcedState);
        }

        protected override void DeactivateRestriction()
        {
            // Null clears the forced state. This is called only when the last source has been
            // removed.
            functionToOverride.SetForcedState(null);
        }

        #region Fields

        private readonly OverridableBoolGenericFunction functionToOverride;
        private readonly bool forcedState;

        #endregion
    }
}
