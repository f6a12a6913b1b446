/*
 * An assigner function driving an ID LED that starts off. Switch input sets the owner's
 * link-suspend state through ViewPath, and DisconnectAssemblyAndClearServer lights the LED when
 * passed true and turns it off otherwise.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
	internal class SelectionManager : AssignerFunction
	{
		private static readonly SeverityTraceSource trace =
			new SeverityTraceSource("LinkSuspendAssignerFunction");

		private readonly ConditionStream linkOwner;
		private static readonly LedValueEventArgs ledOn = LedValueEventArgs.On;
		private static readonly LedValueEventArgs ledOff = LedValueEventArgs.Off;

		static readonly ValueEventArgs initialValue = ledOff;

		public SelectionManager(string name, AssignerRegularity regularity, int channel, int subChannel,
			string[] legends, ConditionStream owner)
			:
				base(name, regularity, channel, subChannel, DisplayAs.OffOn, initialValue,
					InputValidity.BoolEvent, OutputValidity.LedEvent, DisplayUnits.NotApplicable, LedColourType.IdLed, true)
		{
			AddLegends(legends);
			linkOwner = owner;
		}

		protected override void Input(ValueEventArgs e)
		{
			SwitchValueEventArgs switchValue = e as SwitchValueEventArgs;
			// Any other event type is traced as an error and ignored.
			if(switchValue == null)
			{
				trace.TraceEvent(TraceEventType.Error, 0,
					"Received ValueEventsArgs of type {0}, need SwitchValueEventArgs.", e.GetType());
				return;
			}
			// Off suspends the link and On resumes it, while Toggle inverts the owner's current
			// LinkSuspended. Any other switch value leaves this null, so ViewPath isn't called.
			bool? linkSuspended = null;
			switch(switchValue.SwitchValue)
			{
				case SwitchEventType.Off:
					linkSuspended = true;
					break;
				case SwitchEventType.On:
					linkSuspended = false;
					break;
				case SwitchEventType.Toggle:
					linkSuspended = !linkOwner.LinkSuspended;
					break;
			}
			if(linkSuspended.HasValue)
			{
				linkOwner.ViewPath(linkSuspended.Value);
			}
		}

		public void DisconnectAssemblyAndClearServer(bool suspended)
		{
			SendToDisplays(suspended ? ledOn : ledOff);
		}
	}
}
