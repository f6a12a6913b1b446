/*
 * Singleton whose constructor creates a per-console switch assigner function that toggles Telnet
 * access. The nested function starts from TelnetEnabledFromFile and flips its state on each press
 * event. Whenever the state actually changes, it traces the new value and sends an LED on or off
 * value to displays.
 */
using System.Diagnostics;

namespace PRIRORA.AudioServer.Common.Utils
{
    public class TelnetAccessFunction : PRIRORA.UtilsLib.Singleton<TelnetAccessFunction>
    {
        private static readonly PRIRORA.Severity.SeverityTraceSource s_trace = new PRIRORA.Severity.SeverityTraceSource("TelnetAccessFunction", System.Diagnostics.SourceLevels.Information);

        public TelnetAccessFunction()
        {
            var telnetAccessToggleActiveFunction = new TelnetAccessToggleActiveFunction();
        }
        private sealed class TelnetAccessToggleActiveFunction : PRIRORA.AssignerLib.AssignerFunction
        {
            /// <summary>
            /// Nullable so that "not yet set" differs from false: even an initial false differs
            /// from null and is sent out.
            /// </summary>
            private bool? m_telnetEnabled;

            /// <summary>
            /// Registered per console at the minimum per-console regular, with index 0, shown as a
            /// switch.
            /// </summary>
            public TelnetAccessToggleActiveFunction() :
                base("TelnetAccess", PRIRORA.NetworkTypes.AssignerRegularity.PerConsole, PRIRORA.NetworkTypes.AssignerRegularityHelper.Min(PRIRORA.NetworkTypes.AssignerRegularity.PerConsole), 0,
                    PRIRORA.NetworkTypes.DisplayAs.DisplayAsSwitch, null, PRIRORA.NetworkTypes.InputValidity.InputValid, PRIRORA.NetworkTypes.OutputValidity.OutputValid, PRIRORA.NetworkTypes.DisplayUnits.DisplayUnitsUnknown, PRIRORA.NetworkTypes.LedColourType.NotSet)
            {
                AddLegends(new string[] {"Enable Telnet"});
                // This first assignment always counts as a change, so the initial state is traced
                // and sent to displays.
                TelnetEnabled = PRIRORA.TalbeVik.Initialisation.TelnetAndSeverityInit.TelnetEnabledFromFile;
            }

            protected override void Input(PRIRORA.NetworkTypes.ValueEventArgs e)
            {
                if (e is PRIRORA.NetworkTypes.SwitchValueEventArgs switchval
                    && switchval.SwitchValue == PRIRORA.NetworkTypes.SwitchEventType.Press)
                {
                    // Only a press switch event flips the state; other switch events and value
                    // types are ignored.
                    TelnetEnabled = !TelnetEnabled;
                }
            }

            private bool TelnetEnabled
            {
                // Reads false while the value has never been set.
                get { return m_telnetEnabled ?? false; }
                set
                {
                    // Setting the current value again does nothing, so displays are only updated
                    // on a real change.
                    if (m_telnetEnabled != value)
                    {
                        m_telnetEnabled = value;
                        s_trace.TraceEvent(TraceEventType.Information, 0, $"notify all controls - telnet enabled: {m_telnetEnabled}");
                        // Enabled maps to LED On and disabled to LED Off.
                        SendToDisplays(m_telnetEnabled.Value ? PRIRORA.NetworkTypes.LedValueEventArgs.On : PRIRORA.NetworkTypes.LedValueEventArgs.Off);
                    }
                }
            }
        }
    }
}
