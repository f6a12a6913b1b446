/*
 * Base for a pan value that another pan parameter caps. When a value is output, the function
 * registered for the limiting parameter is looked up in the same pan section. If that function is
 * enabled, the delegate computes the allowed value from the request and that function's current
 * value, and the base class limits then apply. A read-only instance always restricts to its
 * initial value and always reports read-only input. The constructor wires the limitable knob
 * assigner, storage by product family and a link-to grouping.
 */
namespace AudioServer.Common
{
    using PRIRORA.UtilsLib;

    using PRIRORA.GenericFunctionLib;

    using PRIRORA.AudioServer.Common.AudioUtils;

    using PRIRORA.NetworkTypes;

    using PRIRORA.AudioServer.Common.ProcessingBlockLib;

    using PRIRORA.DisplayUtils;

    internal abstract class PanLimitableFunction : PanningRealGenericFunction, IAppliesValidity
    {
        /// <summary>
        /// Takes the requested value and the limiting parameter's current value, and returns the
        /// value to use. XyPanner.LimitHeight is one such delegate.
        /// </summary>
        public delegate double LimitFunction(double requestedValue, double limitingFunctionValue);

        private readonly LimitFunction limitFunction;
        private readonly PanParameter limitingParameter;
        private readonly bool isReadOnly;

        protected PanLimitableFunction(string name, AssignerRegularity regularity, int regular, int functionNumber,
            string[] legends, PanSection panSection, RealValueEventArgs initValue, double minValue, double maxValue,
            DisplayAs displayAs, PanParameter panParameter, PanParameter limitingParameter, LimitFunction limitFunction, bool readOnly = false)
            : base(panSection, panParameter, initValue, minValue, maxValue)
        {
            isReadOnly = readOnly;
            this.limitingParameter = limitingParameter;
            this.limitFunction = limitFunction;

            var generic = new PanLimitableAssignerFunction(name, regularity, regular, functionNumber, displayAs, legends, this);

            GenericStorage track;
            if (!Options.Options.IsControlRoomCoreFamily)
            {
                track = new OffsetRealSnapshotStorageGenericStorage(this, panSection.AutoSection);
            }
            else
            {
                track = new MementoFileStorageGenericStorage(this, regularity, FileStorageCategory.Simple, false);
            }

            SetFunctions(generic, track, new LinkToMasterSlaveGenericGrouping(this));
        }

        public override ValueEventArgs LimitOutputValue(ValueEventArgs requestedVal)
        {
            var inputValue = requestedVal as RealValueEventArgs;
            PriroraAssert.Assert(inputValue != null);

            var limitedOutput = requestedVal;

            // If no function is registered, or the one found is not real-valued, the cast yields
            // null and the request is left uncapped.
            var xyPanner = PanFunctionHelper.PanSection.GetPanningFunction(limitingParameter).AsGenericFunction as PanningRealGenericFunction;
            // A disabled limiting function imposes no cap, so the request passes through
            // unchanged.
            if (xyPanner != null && xyPanner.PanFunctionHelper.FunctionEnabled)
            {
                var crossConstantValue = xyPanner.CurrentRealValue.RealValue;
                var inputValue2 = inputValue.RealValue;
                var outputValue2 = limitFunction(inputValue2, crossConstantValue);

                // A new event object is created only when the delegate actually changed the value.
                // For example, a request of 1.0 capped to 0.8 passes on a new 0.8, while a
                // returned 1.0 passes on the original request object.
                if (outputValue2 != inputValue2)
                {
                    limitedOutput = new RealValueEventArgs(outputValue2);
                }
            }

            // The base limits apply after the cross limit in every branch.
            return base.LimitOutputValue(limitedOutput);
        }

        protected override ValueEventArgs RestrictValue(ValueEventArgs requestedVal)
        {
            // While read-only, the request is ignored entirely and the initial value is returned.
            if (isReadOnly)
            {
                return InitValue;
            }

            return base.RestrictValue(requestedVal);
        }

        /// <summary>
        /// Valid maps to bidirectional input with valid output. Invalid maps to read-only input
        /// with no-listen output.
        /// </summary>
        void IAppliesValidity.ApplyExternalValidity(bool isValid)
        {
            ((IAppliesValidity)this).ApplyExternalValidity(isValid ? InputValidity.Bidirectional : InputValidity.ReadOnly, isValid ? OutputValidity.Valid : OutputValidity.NoListen);
        }

        void IAppliesValidity.ApplyExternalValidity(InputValidity? inputValidity, OutputValidity? outputValidity)
        {
            // A read-only instance replaces whatever input validity was requested. Output validity
            // is passed through as given, including null.
            GenericAssignerFunction.SetValidity(isReadOnly ? InputValidity.ReadOnly : inputValidity, outputValidity);
        }
    }
}
