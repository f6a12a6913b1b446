/*
 * Extends the knob assigner so that every display value it computes from input passes through the
 * owning limitable function's LimitOutputValue before being returned. The values before and after
 * that step are traced at information level.
 */
namespace AudioServer.Common
{
    using System.Diagnostics;

    using PRIRORA.Severity;

    using PRIRORA.GenericFunctionLib;

    using PRIRORA.AudioServer.Common.AudioUtils;

    using PRIRORA.NetworkTypes;

    using PRIRORA.DisplayUtils;

    internal class PanLimitableAssignerFunction : KnobGenericAssignerFunction
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("PanLimitableAssignerFunction", SourceLevels.Warning);

        /// <summary>
        /// The same object passed to the base as the controlled function, kept here with its own
        /// type so the limit can be applied through it.
        /// </summary>
        private readonly PanLimitableFunction limitableFunction;

        public PanLimitableAssignerFunction(string name, AssignerRegularity regularity, int regular, int functionNumber, DisplayAs displayAs, string[] legends, PanLimitableFunction limitableFunction)
            : base(name, regularity, regular, functionNumber, displayAs, legends, limitableFunction)
        {
            this.limitableFunction = limitableFunction;
        }

        /// <summary>
        /// The base converts the input to a display value first, and only then is the limit
        /// applied. ignoreAction is left as the base set it; limiting never changes it.
        /// </summary>
        public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal, out bool ignoreAction)
        {
            var displayValue = base.AssignerAction(currentDisplayValue, currentUngroupedValue, linkedRawInputVal, out ignoreAction);
            // pass through display value limiting function

            var limitedDisplayValue = limitableFunction.LimitOutputValue(displayValue);
            trace.TraceEvent(TraceEventType.Information, 0,
                "AssignerAction: Limitable Function limited {0} to {1}.", displayValue, limitedDisplayValue);
            return limitedDisplayValue;
        }
    }
}
