/*
 * Knob assigner whose output is clamped by a ServerList before use. AssignerAction first lets the
 * base knob logic turn raw input into a value. It then passes that value through the list's
 * LimitOutputValue, traces both values at Information level and returns the limited one. The
 * ignoreAction flag set by the base is kept unchanged. The same ServerList is also the function
 * this assigner drives.
 */
using System.Diagnostics;

using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer.Common {
    internal class EditorToken : KnobGenericAssignerFunction {
        private readonly ServerList limitingFunction;

        public EditorToken(string name, AssignerRegularity regularity, int index, int subIndex, DisplayAs type, string[] legends,
                            ServerList limitingFunction)
            : base(name, regularity, index, subIndex, type, legends, limitingFunction, false, ScaleType.DisplayToOutput, double.NaN,
                    double.NaN, 1.0, DisplayUnits.Unitless, LinkBehaviour.AlwaysRelative, false, false) {
            this.limitingFunction = limitingFunction;
        }

        /// <summary>
        /// Shared trace source set to Warning, so the Information message below appears only if the
        /// level is raised.
        /// </summary>
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("PanLimitableAssignerFunction", SourceLevels.Warning);

        public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue,
                                                       ValueEventArgs linkedRawInputVal, out bool ignoreAction) {
            ValueEventArgs val = base.AssignerAction(currentDisplayValue, currentUngroupedValue, linkedRawInputVal, out ignoreAction);

            ValueEventArgs retVal = limitingFunction.LimitOutputValue(val);
            trace.TraceEvent(TraceEventType.Information, 0, "AssignerAction: Limitable Function limited {0} to {1}.", val, retVal);

            return retVal;
        }
    }
}
