using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.AudioServer.Common.ProcessingBlockLib
{
    /// <summary>
    /// Assigner of a format id list function: takes a whole new list as its input.
    /// </summary>
    public class FormatIdListGenericAssignerFunction : GenericAssignerFunction
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("FormatIdListGenericAssignerFunction");

        public FormatIdListGenericAssignerFunction(string name, AssignerRegularity regularity, int regular, int index,
                                                   IReadOnlyList<string> legends, FormatIdListGenericFunction genFunc)
            : base(new FunctionId(name, regularity, regular, index), DisplayAs.DisplayAsFormatIdList, legends.ToArray(), genFunc,
                   DisplayUnits.DisplayUnitsUnknown)
        {
        }

        /// <summary>
        /// Any input other than a FormatIdListValueEventArgs is traced and throws ArgumentOutOfRangeException.
        /// </summary>
        public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue,
                                                      ValueEventArgs linkedRawInputVal, out bool ignoreAction)
        {
            ignoreAction = false;
            if (!(linkedRawInputVal is FormatIdListValueEventArgs inputVal))
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "linkedRawInputVal is not a FormatIdListValueEventArgs, it is {0}", linkedRawInputVal?.GetType());
                throw new ArgumentOutOfRangeException(nameof(linkedRawInputVal), "not a FormatIdListValueEventArgs");
            }
            return new FormatIdListValueEventArgs(inputVal.FormatIds);
        }
    }
}
