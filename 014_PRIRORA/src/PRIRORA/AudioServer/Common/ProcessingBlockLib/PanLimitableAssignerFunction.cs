/*
 * Knob assigner for a limitable pan function. The base knob logic works out the requested value,
 * and that value is then passed through the owning function's LimitOutputValue before it is
 * returned. Each result is traced with both the requested and the limited value.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using System.Diagnostics;

namespace PRIRORA.AudioServer.Common.ProcessingBlockLib
{
    internal class PanLimitableAssignerFunction : KnobGenericAssignerFunction
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource(nameof(PanLimitableAssignerFunction), SourceLevels.Warning);
        /// <summary>
        /// This function's limit is applied to every assigner result; the same object is also given
        /// to the base as its generic function.
        /// </summary>
        private readonly PanLimitableFunction m_panLimitableFunction;

        public PanLimitableAssignerFunction(string name, AssignerRegularity regularity, int regular, 
            int index, DisplayAs displayAs, IReadOnlyList<string> legends, PanLimitableFunction panLimitableFunction) 
            : base(name, regularity, regular, index, displayAs, legends.ToArray(), panLimitableFunction)
        {
            this.m_panLimitableFunction = panLimitableFunction;
        }

        public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal, out bool ignoreAction)
        {
            // ignoreAction comes straight from the base call. The limit is still applied when it
            // is set.
            var requestedValue = base.AssignerAction(currentDisplayValue, currentUngroupedValue, linkedRawInputVal, out ignoreAction);
            var value = m_panLimitableFunction.LimitOutputValue(requestedValue);
            s_trace.TraceEvent(TraceEventType.Information, 0,
                "AssignerAction: Limitable Function limited {0} to {1}.", requestedValue, value);
            return value;
        }
    }
}
