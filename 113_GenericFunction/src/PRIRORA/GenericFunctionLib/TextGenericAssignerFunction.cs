/*
 * Carries a text value through the assigner: AssignerAction accepts only a TextValueEventArgs and
 * returns a new one holding the same text, with ignoreAction false. Any other input type is logged
 * and rejected with ArgumentOutOfRangeException rather than silently ignored.
 */
using System;
using System.Diagnostics;

using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.GenericFunctionLib
{
    public class TextGenericAssignerFunction : GenericAssignerFunction
    {
        public TextGenericAssignerFunction(FunctionId functionId, string[] legends, TextGenericFunction genFunc) : base(functionId, DisplayAs.DisplayAsString, legends, genFunc, DisplayUnits.DisplayUnitsUnknown)
        {
        }

        public TextGenericAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, string[] legends, TextGenericFunction genFunc) : this(new FunctionId(name, regularity, regular, index), legends, genFunc)
        {
        }

        private static readonly SeverityTraceSource s_traceSource = new SeverityTraceSource("TextGenericAssignerFunction");
        public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal, out bool ignoreAction)
        {
            ignoreAction = false;

            if (linkedRawInputVal is not TextValueEventArgs txtEventArgs)
            {
                s_traceSource.TraceEvent(TraceEventType.Error, 0, "linkedRawInputVal is not a TextValueEventArgs, it is {0}", linkedRawInputVal.GetType());
                throw new ArgumentOutOfRangeException(nameof(linkedRawInputVal), "not a TextValueEventArgs");
            }

            // The text is copied into a new event object instead of returning the incoming one.
            return new TextValueEventArgs(txtEventArgs.TxtValue);
        }
    }
}
