/*
 * Turns a switch press into a system shutdown. Input accepts only SwitchValueEventArgs, and a
 * press calls RequestShutdown. RequestShutdown flashes the display yellow, marks input valid and
 * logs, then asks the start sequencer client to exit and shut down. When that request returns
 * false, power is cut directly through PowerManagement.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.SystemStartSequencerClientLib;
using System.Diagnostics;

namespace PRIRORA.RalneRen.PowerStatus
{
	public class SystemShutdownAssignerFunction : AssignerFunction
	{
		private readonly LedValueEventArgs m_shutdownRequestedValue = LedValueEventArgs.Create(LedStatus.Flash, LedColourType.Yellow, LedColourType.NotSet);
		private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("SystemShutdownAssignerFunction", SourceLevels.Information);

		public SystemShutdownAssignerFunction(string name, AssignerRegularity regularity, int regular, int index)
			: base(name, regularity, regular, index, DisplayAs.DisplayAsSwitch, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
		{
		}

		protected override void Input(ValueEventArgs e)
		{
			var switchValueEventArgs = e as SwitchValueEventArgs;
			// Values of any other type are ignored, with no logging and no display change.
			if (switchValueEventArgs == null)
				return;
            else if (switchValueEventArgs.SwitchValue == SwitchEventType.Press || switchValueEventArgs.SwitchValue == SwitchEventType.Press)
            {
                RequestShutdown();
            }
		}

		private void RequestShutdown()
		{
			// Display feedback is sent first, before any shutdown request is made.
			SendToDisplays(m_shutdownRequestedValue);
			SetInputValidity(InputValidity.InputValid, true);

			s_trace.TraceEvent(TraceEventType.Information, 0, "Received input. Requesting exit and shutdown.");

			// PowerOff is only a fallback: it runs just when RequestExitAndShutdown reports
			// failure, so after a successful request this method does nothing more.
			if (!SystemStartSequencerClient.Instance.RequestExitAndShutdown())
			{
				s_trace.TraceEvent(TraceEventType.Warning, 0, "SSS failed to shut us down so calling PowerOff directly!");
				PowerManagement.PowerOff();
			}
		}
	}
}
