using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    public abstract class OverridableBoolGenericFunction
        : BoolGenericFunction,
        IAppliesValidity
    {
        /// <summary>
        /// A boolean function with two optional clamps on the base value pipeline. The override
        /// replaces only what LimitOutputValue returns, while the forced state replaces every value
        /// that passes through RestrictValue. While either clamp is set, the input validity pushed
        /// to the assigner function is InputInvalid; otherwise it is the last externally applied
        /// input validity.
        /// </summary>
        private bool? overrideState;

        private bool? forcedState;

        private InputValidity externalInputValidity;

        protected OverridableBoolGenericFunction(BoolValueEventArgs initValue,
                                                    bool excludeFromLinking = false)
            : base(initValue, excludeFromLinking)
        {
            externalInputValidity = global::PRIRORA.GenericFunctionLib.GenericAssignerFunction.DefaultInputValidity;
        }

        public override ValueEventArgs LimitOutputValue(ValueEventArgs requestedVal)
        {
            // Read into a local so the null check and the cast see the same value.
            var currentOverride = overrideState;
            return currentOverride == null ? base.LimitOutputValue(requestedVal) : BoolValueEventArgs.GetBoolValueEventArgs((bool)currentOverride);
        }

        protected override ValueEventArgs RestrictValue(ValueEventArgs requestedVal)
        {
            var currentForced = forcedState;
            return currentForced == null
                        ? base.RestrictValue(requestedVal)
                        : BoolValueEventArgs.GetBoolValueEventArgs((bool)currentForced);
        }

        public void SetOverrideState(bool? overrideState)
        {
            if (overrideState != this.overrideState)
            {
                // The override only affects output, so outputs are refreshed instead of the value
                // being reapplied.
                this.overrideState = overrideState;
                RefreshOutputs();
                UpdateInputValidity();
            }
        }

        public void SetForcedState(bool? forcedState)
        {
            if (forcedState != this.forcedState)
            {
                this.forcedState = forcedState;
                // Only a newly set force reapplies the current value, pushing it through
                // RestrictValue; clearing the force restores nothing by itself.
                if (this.forcedState != null)
                {
                    ReapplyCurrentValue(FunctionNewValueOrigin.Unknown);
                }

                UpdateInputValidity();
            }
        }

        private void UpdateInputValidity()
        {
            ((AssignerFunction)GenericAssignerFunction).SetInputValidity(GetEffectiveInputValidity(), true);
        }

        void IAppliesValidity.ApplyExternalValidity(bool valid)
        {
            ((IAppliesValidity)this).ApplyExternalValidity(valid ? InputValidity.InputValid : InputValidity.InputInvalid,
                                                            valid ? OutputValidity.OutputValid : OutputValidity.OutputInvalid);
        }

        void IAppliesValidity.ApplyExternalValidity(InputValidity? inputValidity, OutputValidity? outputValidity)
        {
            if (inputValidity != null)
            {
                externalInputValidity = (InputValidity)inputValidity;
            }

            // A null input validity is passed as null, leaving input untouched; otherwise the
            // effective value is sent, which stays InputInvalid while a clamp is active.
            GenericAssignerFunction.SetValidity(inputValidity != null ? (InputValidity?)GetEffectiveInputValidity() : null,
                                                outputValidity);
        }

        private InputValidity GetEffectiveInputValidity()
        {
            // For example, externalInputValidity InputValid with forcedState true gives
            // InputInvalid.
            return overrideState == null && forcedState == null ? externalInputValidity : InputValidity.InputInvalid;
        }
    }
}
