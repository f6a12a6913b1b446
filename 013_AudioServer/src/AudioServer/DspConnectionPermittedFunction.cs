/*
 * Holds a permitted or not permitted flag for the DSP connection and exposes it as a switch on the
 * surfaces. Switch input goes through the nested switch function, which keeps the base switch
 * behaviour and adds a trace line for each action it does not ignore. The hardware update hook
 * passes the value on by calling AttachToolbox on the held connection.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
    using System.Diagnostics;
    internal class DspConnectionPermittedFunction : BoolGenericFunction
    {
        private readonly ProcessSite dspConnection;
        private static readonly SeverityTraceSource Tracer =
            new SeverityTraceSource("DspConnectionPermittedFunction", SourceLevels.Information);
        private static readonly string[] Legends =
            new[] { "Prmt", "DSP Connection Permitted" };

        public DspConnectionPermittedFunction(string name, AssignerRegularity regularity, int group, int index, ProcessSite dspConnection, bool permitted) 
            : base(BoolValueEventArgs.GetBoolValueEventArgs(permitted), false)
        {
            this.dspConnection = dspConnection;
            // The switch, storage and grouping objects are all given this instance, so they all
            // work on this one boolean value.
            this.SetFunctions(
                new PermittedSwitchFunction(name, regularity, group, index, DspConnectionPermittedFunction.Legends, this),
                new NoGenericStorage(this),
                new NoGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            // The value itself is not passed here; the connection object is expected to read what
            // it needs when AttachToolbox runs.
            this.dspConnection.AttachToolbox();
        }

        class PermittedSwitchFunction : SwitchGenericAssignerFunction
        {
            public PermittedSwitchFunction(
                string name,
                AssignerRegularity regularity,
                int group,
                int index,
                string[] legends,
                BoolGenericFunction function)
                : base(name, regularity, group, index, legends, function)
            {
            }

            public override ValueEventArgs AssignerAction(
                ValueEventArgs currentDisplayValue,
                ValueEventArgs currentUngroupedValue,
                ValueEventArgs linkedRawInputVal,
                out bool ignoreAction)
            {
                // The base switch logic decides both the new value and whether the press is
                // ignored.
                ValueEventArgs result = base.AssignerAction(
                    currentDisplayValue,
                    currentUngroupedValue,
                    linkedRawInputVal,
                    out ignoreAction);

                // Ignored presses are not traced, but the base result is still returned unchanged
                // in both cases.
                if (!ignoreAction)
                {
                    Tracer.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "DspConnectionPermittedFunction received input {0} from {1} so applying {2}.",
                        linkedRawInputVal,
                        linkedRawInputVal.SurfaceId,
                        result);
                }

                return result;
            }
        }
    }
}
