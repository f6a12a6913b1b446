/*
 * Knob assigner whose accepted values are limited to the ValidInputValues set of a
 * RestrictedInputIntRealGenericFunction. CollatePrepareData guarantees the prepare data is a
 * RestrictedRealPrepareEventArgs carrying that set, then lets the base knob fill the rest.
 * AssignerAction runs the normal knob step and then sets ignoreAction when the resulting real
 * value is outside the set. A null set means no restriction.
 */
using System.Diagnostics;

using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.GenericFunctionLib
{
    public class RestrictedInputKnobGenericAssignerFunction : KnobGenericAssignerFunction
    {
        /// <summary>
        /// The same object passed to the base as genFunc, kept here with its specific type so
        /// ValidInputValues can be read.
        /// </summary>
        private readonly RestrictedInputIntRealGenericFunction restrictedContainer;

        public RestrictedInputKnobGenericAssignerFunction(FunctionId functionId, DisplayAs displayAs, string[] legends, RestrictedInputIntRealGenericFunction genFunc, bool inverted = false, ScaleType scale = ScaleType.Linear, double accelerateBelow = double.NaN, double accelerateAbove = double.NaN, double travelMultiplier = 1.0, DisplayUnits displayUnits = DisplayUnits.DisplayUnitsUnknown, LinkBehaviour linkingBehaviour = LinkBehaviour.Auto)
            : base(functionId, displayAs, legends, genFunc, inverted, scale, accelerateBelow, accelerateAbove, travelMultiplier, displayUnits, linkingBehaviour)
        {
            restrictedContainer = genFunc;
        }

        public RestrictedInputKnobGenericAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, DisplayAs displayAs, string[] legends, RestrictedInputIntRealGenericFunction genFunc, bool inverted = false, ScaleType scale = ScaleType.Linear, double accelerateBelow = double.NaN, double accelerateAbove = double.NaN, double travelMultiplier = 1.0, DisplayUnits displayUnits = DisplayUnits.DisplayUnitsUnknown, LinkBehaviour linkingBehaviour = LinkBehaviour.Auto) : this(new FunctionId(name, regularity, regular, index), displayAs, legends, genFunc, inverted, scale, accelerateBelow, accelerateAbove, travelMultiplier, displayUnits, linkingBehaviour)
        {
        }

        private static readonly SeverityTraceSource s_traceSource = new SeverityTraceSource("RestrictedInputKnobGenericAssignerFunction");

        protected override void CollatePrepareData()
        {
            var realPrepareData = PrepareData as RestrictedRealPrepareEventArgs;

            // A null PrepareData, or one of a different type, is replaced by a new
            // RestrictedRealPrepareEventArgs, so the base collation writes into an object that can
            // also hold ValidValues.
            if (realPrepareData == null)
            {
                realPrepareData = new RestrictedRealPrepareEventArgs();
                PrepareData = realPrepareData;
            }

            // The valid set is copied before the base collation so both are present in the same
            // prepare data.
            if (restrictedContainer != null)
                realPrepareData.ValidValues = restrictedContainer.ValidInputValues;

            base.CollatePrepareData();
        }

        public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal, out bool ignoreAction)
        {
            var newDisplayValue = base.AssignerAction(currentDisplayValue, currentUngroupedValue, linkedRawInputVal, out var baseIgnoreAction);

            // A non-real result from the base cannot be checked against the valid set, so it is
            // logged and passed through with the base ignore flag.
            if (newDisplayValue is not RealValueEventArgs newRealDisplayValue)
            {
                s_traceSource.TraceEvent(TraceEventType.Error, 0, "Invalid ValueEventArgs.");
                ignoreAction = baseIgnoreAction;
                return newDisplayValue;
            }

            var validInputValues = restrictedContainer.ValidInputValues;
            // The value is still returned when ignored. Membership uses exact equality of the
            // double, so the base result must match a valid value exactly.
            ignoreAction = baseIgnoreAction || (validInputValues != null && !validInputValues.Contains(newRealDisplayValue.RealValue));

            return newRealDisplayValue;
        }
    }
}
