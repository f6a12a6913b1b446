/*
 * Assigns an automatic control to the per-console "TelnetAccess" function. Whenever that
 * function's LED display changes, telnet is enabled or disabled to match.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.Initialisation;
using System.Diagnostics;

namespace PRIRORA.RalneRen.Platform.Telnet
{
	public class TelnetAccessControl
	{
		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("TelnetAccessControl", SourceLevels.Information);

		public TelnetAccessControl(Assigner assigner)
		{
			var assignerControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.PerAutomatic, 0, 0);
			assignerControl.DisplayChanged += OnDisplayChanged;
			assigner.AssignByName(assignerControl, "TelnetAccess", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
		}

		private void OnDisplayChanged(object sender, ValueEventArgs e)
		{
			var status = e as LedValueEventArgs;

			// Display values that are not LED states are ignored and leave the telnet setting
			// unchanged.
			if (status == null)
			{
				return;
			}

			// Only LedStatus.On enables telnet; every other LED status disables it.
			bool telnetenabled = status.LedStatus == LedStatus.On;
			traceSource.TraceEvent(TraceEventType.Information, 0, string.Format("setting telnet enabled to {0}", telnetenabled));
			TelnetAndSeverityInit.SetTelnetEnabled(telnetenabled);
		}
	}
}
