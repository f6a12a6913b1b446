/*
 * Turns a switch input into a system shutdown. A Press or On value makes the function fast-flash
 * its displays yellow, mark its input invalid so later presses are ignored, log the request and
 * ask the system start sequencer client to exit and shut down. When that request returns false,
 * the machine is powered off directly.
 */
#region

using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.Platform;
using PRIRORA.SystemStartSequencerClientLib;

#endregion

namespace PRIRORA.RalneRen.Platform.PowerStatus
{
    public class SystemShutdownAssignerFunction : AssignerFunction
    {
        #region constructors
        /// <summary>
        /// Starts with input and output valid and no initial LED value.
        /// </summary>
        public SystemShutdownAssignerFunction(string name, AssignerRegularity regularity, int regular, int index)
            : base(
                name,
                regularity,
                regular,
                index,
                DisplayAs.DisplayAsSwitch,
                null,
                InputValidity.InputValid,
                OutputValidity.OutputValid,
                DisplayUnits.DisplayUnitsUnknown,
                LedColourType.NotSet,
                /* writable */ true)
        {
        }
        #endregion
        #region protected methods
        protected override void Input(ValueEventArgs e)
        {
            // Non-switch values are ignored.
            if (!(e is SwitchValueEventArgs switchValueEventArgs))
            {
                return;
            }

            // Press and On both request shutdown. Release and other values are ignored.
            switch (switchValueEventArgs.SwitchValue)
            {
                case SwitchEventType.Press:
                case SwitchEventType.On:
                    RequestShutdown();
                    break;
            }
        }
        #endregion
        #region private methods

        private void RequestShutdown()
        {
            // The LED value is sent before the shutdown request, so the flashing is set before the
            // request is made.
            SendToDisplays(m_shutdownLedValue);

            // ignore further button presses
            SetInputValidity(InputValidity.InputInvalid);

            s_trace.TraceEvent(TraceEventType.Information, 0,
                                    "Received input. Requesting exit and shutdown.");

            // A true result leaves shutdown to the sequencer. Only false falls back to
            // PowerManagement.PowerOff, after a warning is logged.
            if (!SystemStartSequencerClient.Instance.RequestExitAndShutdown())
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0,
                                        "SSS failed to shut us down so calling PowerOff directly!");
                PowerManagement.PowerOff();
            }
        }

        #endregion
        #region private fields

        private static readonly SeverityTraceSource
            // ReSharper disable once InconsistentNaming
            s_trace = new SeverityTraceSource("SystemShutdownAssignerFunction", SourceLevels.Information);
        private readonly LedValueEventArgs m_shutdownLedValue = LedValueEventArgs.Create(LedStatus.FastFlash, LedColourType.Yellow, LedColourType.NotSet);
        #endregion
    }
}
