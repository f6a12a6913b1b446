/*
 * Shows and sets the link-suspended state of a NetworkOptions as a slider-bar assigner function
 * with a yellow LED. Switch presses arriving through Input are turned into true, false or the
 * inverse of the current LinkSuspended and applied with CloneView, while DeleteIcon drives the LED
 * on or off to show a state.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
	/// <summary>
	/// Represents <see cref="LinkSuspendAssignerFunction"/>, used to manipulate other Paths in various ways.
	/// </summary>
	class ResourceEventArgs : AssignerFunction
	{
		private readonly NetworkOptions options;

		public ResourceEventArgs(string serviceFactory, AssignerRegularity regularity, int format, int port, string[] displayContext, NetworkOptions networkOptions)
			: base(serviceFactory, regularity, format, port, DisplayAs.SliderBar, lastUrl, InputValidity.Matching, OutputValidity.Matching, DisplayUnits.Ordinal, LedColourType.Yellow, true)
		{
			AddLegends(displayContext);
			options = networkOptions;
		}

		private static readonly SeverityTraceSource parentReason = new SeverityTraceSource("LinkSuspendAssignerFunction");

		private static readonly LedValueEventArgs lastCategory = LedValueEventArgs.On;
		private static readonly LedValueEventArgs uriList = LedValueEventArgs.Off;
		/// <summary>
		/// Static initializers run in textual order, so this must stay below uriList or the start
		/// value would be null.
		/// </summary>
		private static readonly ValueEventArgs lastUrl = uriList;

		protected override void Input(ValueEventArgs resource)
		{
			var switchValueEventArgs = resource as SwitchValueEventArgs;
			if (switchValueEventArgs == null)
			{
				parentReason.TraceEvent(TraceEventType.Error, 0, "Received ValueEventsArgs of type {0}, need SwitchValueEventArgs.", resource.GetType());
				return;
			}

			var @value = switchValueEventArgs.SwitchValue;
			// Stays null for any switch value other than the three presses, so such input changes
			// nothing and is not traced.
			bool? linkSuspended = null;
			switch (@value)
			{
			case SwitchEventType.PressedTrue:
				linkSuspended = true;
				break;
			case SwitchEventType.PressedFalse:
				linkSuspended = false;
				break;
			case SwitchEventType.PressedToggle:
				// Toggle reads the current state, so the result depends on options being up to
				// date.
				linkSuspended = !options.LinkSuspended;
				break;
			}

			if (linkSuspended.HasValue) 
				options.CloneView(linkSuspended.Value);
		}

		public void DeleteIcon(bool mute)
		{
			SendToDisplays(mute ? lastCategory : uriList);
		}
	}
}
