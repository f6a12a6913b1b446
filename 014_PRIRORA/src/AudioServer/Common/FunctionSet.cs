/*
 * A knob assigner caps each value it computes by passing it through its PackageStack's
 * LimitOutputValue before returning it. The same PackageStack is both the function this knob
 * controls and the limiter, so the knob never returns a display value beyond the current cap.
 */
namespace AudioServer.Common
{
    using System.Diagnostics;

    using PRIRORA.NetworkTypes;

    using PRIRORA.AudioServer.Common.ProcessingBlockLib;

    using PRIRORA.GenericFunctionLib;

    using PRIRORA.Severity;

    internal class FunctionSet : KnobGenericAssignerFunction
    {
        private static readonly SeverityTraceSource PanLimitableAssignerFunctionTraceSource = new SeverityTraceSource("PanLimitableAssignerFunction", SourceLevels.Warning);

        private readonly PackageStack limitableFunction;

        public FunctionSet(string name, AssignerRegularity regularity, int primaryIndex, int secondaryIndex, DisplayAs displayAs, string[] legends, PackageStack limitableFunction)
            : base(name, regularity, primaryIndex, secondaryIndex, displayAs, legends, limitableFunction, displayAsFeedback: false)
        {
            this.limitableFunction = limitableFunction;
        }

        /// <summary>
        /// The base computes the new display value and sets ignoreAction, and that flag is returned
        /// unchanged. The limit is applied even when the base asks for the action to be ignored.
        /// </summary>
        public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal, out bool ignoreAction)
        {
            var newDisplay = base.AssignerAction(currentDisplayValue, currentUngroupedValue, linkedRawInputVal, out ignoreAction);
            // The trace below logs the value before and after limiting, which shows whether the
            // cap changed it.
            var limitedDisplay = this.limitableFunction.LimitOutputValue(newDisplay);

            ((TraceSource)PanLimitableAssignerFunctionTraceSource).TraceEvent(TraceEventType.Information, 0, "AssignerAction: Limitable Function limited {0} to {1}.", newDisplay, limitedDisplay);
            return limitedDisplay;
        }
    }
}
