/*
 * Turns Telnet access on and off from the LED state of the console's TelnetAccess switch function.
 * The constructor attaches a helper control to that function, and each display change from it sets
 * the global Telnet-enabled flag.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.RalneRen.Telnet
{
    /// <summary>
    /// This class will link into the TelnetAccess assigner function and enable or
    /// disable the various Telnet listeners
    /// </summary>
    public class TelnetAccessControl
    {
        public TelnetAccessControl(Assigner assigner)
        {
            var cApp = assigner as ConnectedAssigner;
            // Only a ConnectedAssigner is used here; with any other assigner no control is
            // attached, and this class never changes the Telnet state.
            if (cApp != null)
            {
                var switchControl = new AutoEventAssignerControl("Automatic");
                // Subscribing before AssignByName means any display change that the assignment
                // raises is already handled.
                switchControl.DisplayChanged += OnTelnetAccessDisplayChanged;
                cApp.AssignByName(switchControl, "TelnetAccess", AssignerRegularity.Switch, 0, 0,
                                  AssignerFunctionLocation.Console);
            }
        }

        private static readonly SeverityTraceSource TraceSource =
            new SeverityTraceSource("TelnetAccessControl", SourceLevels.Information);

        private void OnTelnetAccessDisplayChanged(object sender, ValueEventArgs e)
        {
            var ledValueEventArgs = e as LedValueEventArgs;
            // Non-LED display values carry no on/off state, so they leave the Telnet setting
            // unchanged.
            if (ledValueEventArgs == null)
            {
                return;
            }

            // Any status other than LedOn disables Telnet.
            var telnetEnabled = ledValueEventArgs.LedStatus == LedStatus.LedOn;
            TraceSource.TraceEvent(TraceEventType.Information, 0, string.Format("setting telnet enabled to {0}", telnetEnabled));
            TalbeVik.Initialisation.TelnetAndSeverityInit.TelnetEnabled = telnetEnabled;
        }
    }
}
