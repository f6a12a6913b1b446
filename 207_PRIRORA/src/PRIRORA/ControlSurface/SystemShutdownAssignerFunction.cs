/*
 * Gives the control surface a boolean switch that starts a system shutdown. Input accepts only
 * switch events, and only a Toggle or a Pressed event goes on to RequestShutdown. RequestShutdown
 * sends fixed LED values to the displays, marks input invalid, then asks the start sequencer
 * client to exit and shut down. If that request returns false, it calls PowerOff directly.
 */
namespace PRIRORA.ControlSurface {
    using System;
    using Severity;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.SystemStartSequencerClientLib;
    using PRIRORA.TalbeVik;

    public class SystemShutdownAssignerFunction : AssignerFunction {
        /// <summary>
        /// LED values sent to the displays as soon as a shutdown is requested.
        /// </summary>
        private readonly LedValueEventArgs defaultOptions = new LedValueEventArgs(LedStatus.On, LedColourType.NoColour, LedColourType.Off);

        public SystemShutdownAssignerFunction(string name, AssignerRegularity regularity, int regular, int index)
            : base(name, regularity, regular, index, DisplayAs.Switch, null, InputValidity.On, OutputValidity.On, DisplayUnits.Boolean, LedColourType.Off, true) {
        }

        protected override void Input(ValueEventArgs receivedValueEventArgs) {
            var receivedSwitchValueEventArgs = receivedValueEventArgs as SwitchValueEventArgs;
            // Events that are not switch events are ignored.
            if (receivedSwitchValueEventArgs == null)
                return;

            // Any other switch event type does nothing.
            if (receivedSwitchValueEventArgs.SwitchValue == SwitchEventType.Toggle ||
                receivedSwitchValueEventArgs.SwitchValue == SwitchEventType.Pressed) {
                RequestShutdown();
            }
        }

        private static readonly SeverityTraceSource sts = new SeverityTraceSource("SystemShutdownAssignerFunction", System.Diagnostics.SourceLevels.Information);

        private void RequestShutdown() {
            SendToDisplays(defaultOptions);
            // Displays and input validity are updated before the request, so they change even if
            // the request below does not return.
            SetInputValidity(InputValidity.Off, true);

            sts.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Received input. Requesting exit and shutdown.");
            // A false result means the sequencer did not take over the shutdown, so power is cut
            // locally instead.
            if (!SystemStartSequencerClient.Instance.RequestExitAndShutdown()) {
                sts.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0,"SSS failed to shut us down so calling PowerOff directly!");
                PowerManagement.PowerOff();
            }
        }
    }
}
