/*
 * Abstract base for a pan control whose output is capped by another pan parameter. Its knob is a
 * FunctionSet, which passes each computed value to LimitOutputValue. There the limiting function's
 * current value and the requested value go through the limit delegate, and then through the base
 * limit. An optional fixed mode pins the value to its initial value and forces input validity to
 * InvalidIgnoreButKeepLastKnow.
 */
namespace AudioServer.Common
{
    using PRIRORA.NetworkTypes;
    using PRIRORA.AudioServer.Common.ProcessingBlockLib;

    using PRIRORA.GenericFunctionLib;

    using PRIRORA.AssignerLib;

    using PRIRORA.UtilsLib;

    using PanParameter = PRIRORA.AudioServer.Common.AudioUtils.PanParameter;

    internal abstract class PackageStack : DatabaseService, IAppliesValidity
    {
        /// <summary>
        /// The rule that turns the requested value and the limiting function's value into the
        /// allowed value.
        /// </summary>
        private readonly AddinQueue limitFunction;

        private readonly PanParameter limitingParameter;

        /// <summary>
        /// When true, every requested value is replaced by InitValue and input validity is held
        /// invalid.
        /// </summary>
        private readonly bool fixedAtInitValue;

        protected PackageStack(string name, AssignerRegularity regularity, int primaryIndex, int secondaryIndex, string[] legends, PanSection panSection, RealValueEventArgs initValue, double minimumValue, double maximumValue, DisplayAs displayAs, PanParameter panParameter, PanParameter limitingParameter, AddinQueue limitFunction, bool fixedAtInitValue = false)
            : base(
                panSection,
                panParameter,
                initValue,
                minimumValue,
                maximumValue,
                double.NaN,
                double.NaN)
        {
            this.fixedAtInitValue = fixedAtInitValue;
            this.limitingParameter = limitingParameter;
            this.limitFunction = limitFunction;

            // The knob is a FunctionSet bound to this function, so each knob action is capped by
            // LimitOutputValue.
            var knob = new FunctionSet(name, regularity, primaryIndex, secondaryIndex, displayAs, legends, this);

            GenericStorage genericStorage = Options.Options.IsControlRoomCoreFamily ? (GenericStorage)new MementoFileStorageGenericStorage(this, regularity, FileStorageCategory.GlobalNonOrientation) : new OffsetRealSnapshotStorageGenericStorage(this, panSection.AutoSection);

            GenericGrouping genericGrouping = new LinkToMasterSlaveGenericGrouping(this);

            this.SetFunctions(knob, genericStorage, genericGrouping);
        }

        /// <summary>
        /// The first argument is the requested value, the second is the limiting function's current
        /// real value, and the result is the value allowed.
        /// </summary>
        public delegate double AddinQueue(double requestedValue, double limitingFunctionValue);

        public override ValueEventArgs LimitOutputValue(ValueEventArgs requestedVal)
        {
            var requestedReal = requestedVal as RealValueEventArgs;
            // Only real values are expected. Any other value type fails the assertion.
            PriroraAssert.Assert(requestedReal != null);
            ValueEventArgs limitedValue = requestedVal;
            // AsGenericFunction is used without a null check, so the limiting parameter must have
            // a panning function. Only its cast to DatabaseService may come back null.
            var panningFunctionHelper = this.PanFunctionHelper.PanSection.GetPanningFunction(this.limitingParameter).AsGenericFunction as DatabaseService;

            // If the limiting function is missing or disabled, the requested value goes to the
            // base limit unchanged.
            if (panningFunctionHelper != null && panningFunctionHelper.PanFunctionHelper.FunctionEnabled)
            {
                var limitFuncVal = panningFunctionHelper.CurrentRealValue.RealValue;
                var requestedVuePath = requestedReal.RealValue;

                var limitedPath = this.limitFunction(requestedVuePath, limitFuncVal);

                // A new value object is made only when the delegate changes the number, by exact
                // comparison. An unchanged request keeps its original instance.
                if (limitedPath != requestedVuePath)
                {
                    limitedValue = new RealValueEventArgs(limitedPath);
                }
            }

            // The base limit always runs last, after the limiting parameter's cap.
            return base.LimitOutputValue(limitedValue);
        }

        protected override ValueEventArgs RestrictValue(ValueEventArgs requestedVal)
        {
            // In fixed mode, any request, including a stored or grouped value, is turned into
            // InitValue.
            if (this.fixedAtInitValue)
            {
                return this.InitValue;
            }

            return base.RestrictValue(requestedVal);
        }

        /// <summary>
        /// A true flag gives Valid input and output. A false flag gives
        /// InvalidIgnoreButKeepLastKnow input and Banned output. The call goes through the
        /// two-argument overload, so fixed mode still overrides the input validity.
        /// </summary>
        void IAppliesValidity.ApplyExternalValidity(bool valid)
        {
            ((IAppliesValidity)this).ApplyExternalValidity(valid ? InputValidity.Valid : InputValidity.InvalidIgnoreButKeepLastKnow, valid ? OutputValidity.Valid : OutputValidity.Banned);
        }

        /// <summary>
        /// In fixed mode, input validity is always InvalidIgnoreButKeepLastKnow, whatever is
        /// passed. Output validity, including null, is passed through as given.
        /// </summary>
        void IAppliesValidity.ApplyExternalValidity(InputValidity? inputValidity, OutputValidity? outputValidity)
        {
            ((DisableableAssignerFunction)this.GenericAssignerFunction).SetValidity(this.fixedAtInitValue ? InputValidity.InvalidIgnoreButKeepLastKnow : inputValidity, outputValidity);
        }
    }
}
