/*
 * Passes a regularity and regular pair straight through. AssignerAction accepts only a
 * RegularityRegularValueEventArgs and returns a fresh one with the same two fields; any other
 * input type is logged and raises an exception. CollatePrepareData makes sure the prepare data
 * carries the generic function's AllocateDomain as the valid regularities before the base
 * collation runs.
 */
using System;
using System.Diagnostics;

using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.GenericFunctionLib
{
    public class RegularityRegularGenericAssignerFunction : GenericAssignerFunction
    {
        public RegularityRegularGenericAssignerFunction(FunctionId functionId, string[] legends, RegularityRegularGenericFunction genFunc, DisplayAs displayAs = DisplayAs.DisplayAsRegularityAndRegular) : base(functionId, displayAs, legends, genFunc, DisplayUnits.DisplayUnitsUnknown)
        {
        }

        public RegularityRegularGenericAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, string[] legends, RegularityRegularGenericFunction genFunc, DisplayAs displayAs = DisplayAs.DisplayAsRegularityAndRegular) : this(new FunctionId(name, regularity, regular, index), legends, genFunc, displayAs)
        {
        }

        private static readonly SeverityTraceSource s_traceSource = new SeverityTraceSource("RegularityRegularGenericAssignerFunction");
        public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal, out bool ignoreAction)
        {
            ignoreAction = false;

            // A wrong input type is logged together with the current stack trace, to help locate
            // the caller, and is then rejected with ArgumentOutOfRangeException rather than being
            // ignored.
            if (linkedRawInputVal is not RegularityRegularValueEventArgs regularEventArgs)
            {
                s_traceSource.TraceEvent(TraceEventType.Error, 0, "linkedRawInputVal is not an RegularityRegularValueEventArgs, it is {0}", linkedRawInputVal.GetType());
                s_traceSource.TraceEvent(TraceEventType.Error, 0, "StackTrace:\n{0}", Environment.StackTrace);
                throw new ArgumentOutOfRangeException(nameof(linkedRawInputVal), "not a RegularityRegularValueEventArgs");
            }

            var regularity = regularEventArgs.Regularity;
            var regular = regularEventArgs.Regular;

            // A new instance is returned instead of the incoming object.
            return new RegularityRegularValueEventArgs(regularity, regular);
        }

        protected override void CollatePrepareData()
        {
            // Prepare data is created only when absent, so an existing
            // RegularityRegularPrepareEventArgs is filled in place.
            PrepareData ??= new RegularityRegularPrepareEventArgs();

            var regularityRegularPrepareEventArgs = PrepareData as RegularityRegularPrepareEventArgs;
            var regularityRegularGenericFunction = GenericFunction as RegularityRegularGenericFunction;
            // The valid regularities are filled in before base.CollatePrepareData, so the base
            // step runs with them already present.
            regularityRegularPrepareEventArgs.ValidRegularities = regularityRegularGenericFunction.AllocateDomain;

            base.CollatePrepareData();
        }
    }
}
