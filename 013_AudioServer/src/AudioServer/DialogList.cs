/*
 * Registers an enum assigner function over OscDeviceType with None as its default. It expects no
 * input, so any value arriving at Input is only logged as a warning through a shared trace source.
 */
namespace AudioServer
{
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.OSC;
    using PRIRORA.Severity;

    internal class DialogList
        : EnumAssignerFunction<OscDeviceType>
    {
        public DialogList(string assignerName, AssignerRegularity regularity, int ctrlId, int blockIndex)
            : base(
            assignerName, regularity, ctrlId, blockIndex, OscDeviceType.None, null)
        {
        }

        static readonly SeverityTraceSource parentCaption
            = new SeverityTraceSource("OscDeviceTypeAssignerFunction", System.Diagnostics.SourceLevels.Information);

        protected override void Input(ValueEventArgs value)
        {
            // Logging at warning level keeps the unexpected value visible without changing any
            // state.
            parentCaption.TraceEvent
                (System.Diagnostics.TraceEventType.Warning, 0, "Received {0}, but not expecting any.", value.ToDisplayString());
        }
    }
}
