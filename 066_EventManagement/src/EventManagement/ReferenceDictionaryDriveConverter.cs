/*
 * Turns GPI edges routed to this event into a boolean event status, and the event is itself a
 * routable destination. Build creates a GpiSignalDest, subscribes to its DetectedActivity and
 * registers it in the LocalTriggerIORegistry under this event's routing id. Destroy reverses all
 * three steps. OnDetectedActivity reads the first Gpi of each notification and derives the new
 * status from the configured input action, the inversion flag, the current status and how long the
 * input was held. Settings and mementos only change the action and inversion and do not rebuild.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.ConsoleIO;
using PRIRORA.EventManagement;
using PRIRORA.GpiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using ProtoBuf;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.TalbeVik.InputActionLib;
using GpiInputAction = PRIRORA.NetworkTypes.Events.GpiInputAction;

/*
 * Event Source extension for Gpio
 */

namespace EventManagement
{
	// Template for external input connection points such as a GPI
	// Event receives an emulation of input (e.g. GPI transition) that propagates downstream signals and/or triggers user actions
	class ReferenceDictionaryDriveConverter : EventSourceHost
	{
		private const bool CIsRoutable = true;
		private GpiSignalDest signalDest;
		private GpiInputAction gpiInputAction;
		private bool inverted;
		/// <summary>
		/// A Stopwatch timestamp of the last edge handled by the plain-following branch; the hold
		/// test measures from it.
		/// </summary>
		private long lastChangeTimestamp;
		/// <summary>
		/// The status before the last press; the hold modes toggle relative to it on release
		/// instead of relative to the current status.
		/// </summary>
		private bool previousStatus;

		public ReferenceDictionaryDriveConverter(int eventId, int moduleId, SeverityTraceSource syncObject)
			: base(eventId, moduleId, syncObject)
		{
			gpiInputAction = GpiInputAction.Latching;
			inverted = false;
		}
		
		protected override string DebugTracableTypeName => "GpiInputEventSourceHost";
		public override bool IsRoutable => CIsRoutable;

		public override IRoutable GetRoutable()
		{
			// This is null before Build and after Destroy.
			return signalDest;
		}

		public override void Build()
		{
			// Destroy first, so a repeated Build deregisters and unsubscribes the previous
			// destination instead of registering a second one.
			Destroy();

			base.Build();
			
			signalDest = new GpiSignalDest(m_parentRoutingId, 1); // only possible ever because we're not using a port

			signalDest.DetectedActivity += OnDetectedActivity;

			var si = LocalTriggerIORegistry.Instance;
			TriggerSlotIORange range = new TriggerSlotIORange(SubHostID.Event, m_eventRoutingId);	// Route to the input source
			range.Dests = new IGpiDest[] { signalDest };
			si.RegisterRange(range);
		}

		public override void Destroy()
		{
			if (signalDest != null)
			{
				var si = LocalTriggerIORegistry.Instance;
				// An equivalent range is rebuilt for deregistration from the same sub-host, event
				// routing id and destination that Build registered.
				TriggerSlotIORange range = new TriggerSlotIORange(SubHostID.Event, m_eventRoutingId);	// Route to the input source
				range.Dests = new IGpiDest[] { signalDest };
				si.DeregisterRange(range);
				
				signalDest.DetectedActivity -= OnDetectedActivity;
				signalDest = null;
			}

			base.Destroy();
		}

		// GPI input Schema updates to necessary mutable variables and executes actions based on those variables
		private void OnDetectedActivity(object sender, GpiInputEventArgs e)
		{
			TraceEvent(TraceEventType.Information, 0, @"Detected GPI Activity");
			if (e.Data is GpiCollection gpiArgs)
			{
				// Only the first Gpi is read; an empty list or an Unknown state leaves the status
				// unchanged.
				var gpi = gpiArgs.GpiList.FirstOrDefault();

				// Event's underlying signal. Return if Gpi state is invalid.
				if ((gpi != null) && (gpi.Status != Gpi.State.Unknown))
				{
					// Source signal
					bool on = (inverted ? (gpi.Status == Gpi.State.FallingEdge) : (gpi.Status == Gpi.State.RisingEdge));

					// The duration is converted to Stopwatch ticks as milliseconds: with a
					// frequency of 10,000,000 and a duration of 500, a release more than 5,000,000
					// ticks after the last edge counts as a hold. A press edge is never a hold.
					bool hold = (!on) && (Stopwatch.GetTimestamp() - lastChangeTimestamp > ((Stopwatch.Frequency * MouseTouchSettings.PressHoldDuration) / 1000.0));

					// Event status. Remember on false.
					bool status = (CurrentStatus is BoolValueEventArgs boolStatus) ? boolStatus.BoolValue : false;

					// Latching toggles on every press edge and ignores releases.
					if (gpiInputAction == GpiInputAction.Latching)
					{
						// Flip, i.e. Transition only events on source on->off.
						if (on) status = !status;
					}
					else if ((gpiInputAction == GpiInputAction.MomentaryOnHold) && !on && !hold)
					{
						// Toggle for Hold events when source released within the hold window
						status = !previousStatus;
					}
					else if ((gpiInputAction == GpiInputAction.LatchOnHold) && !on && hold)
					{
						// Toggle for HoldClose events when source released after the hold window
						status = !previousStatus;
					}
					else
					{
						// Plain Momentary always lands here, as do presses in the hold modes and
						// releases outside their window. For example, with MomentaryOnHold and
						// status false, a press saves false and sets true. A quick release sets
						// !false, so the status stays true. The next press saves true, and a quick
						// release then sets false. A long release lands here and simply follows
						// the edge to false.
						previousStatus = status;
						status = gpi.Status == Gpi.State.RisingEdge;
						// With inversion a falling edge gives true, matching the inverted meaning
						// of on above.
						if (inverted) status = !status;

						lastChangeTimestamp = Stopwatch.GetTimestamp();
					}

					SetCurrentStatus(status ? BoolValueEventArgs.True : BoolValueEventArgs.False);
				}
			}
		}

		public override void InvokeTest(bool on)
		{
			// Builds a single Gpi with index 1 and sends it through the same handler as real
			// input, so the test follows the configured action. Before Build the sender is null.
			GpiInputEventArgs args = new GpiInputEventArgs(new GpiCollection(new Gpi(1, on ? Gpi.State.RisingEdge : Gpi.State.FallingEdge)));
			OnDetectedActivity(signalDest, args);
		}

		public override void ConfigureFromMemento(PRIRORA.EventManagement.EventModuleHost.EventModuleHostMemento memento, PRIRORA.EventManagement.Event owner, bool isFromFileImport)
		{
			base.ConfigureFromMemento(memento, owner, isFromFileImport);

			if (memento is MenuItemEventArgsDriveConverter gec)
			{
				// Only the fields change here; the new action applies to the next edge, and
				// nothing is rebuilt.
				gpiInputAction			= gec.ResolveOptions;
				inverted	= gec.IncreaseEmulator;
			}
		}

		public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, PRIRORA.EventManagement.Event owner)
		{
			base.ConfigureFromEventArgs(args, owner);

			if (args is GpiEventSourceSettingsValueEventArgs geArgs)
			{
				gpiInputAction			= geArgs.Action;
				inverted	= geArgs.Inverted;
			}
		}

		public override PRIRORA.EventManagement.EventModuleHost.EventModuleHostMemento CreateMemento()
		{
			return new MenuItemEventArgsDriveConverter(m_eventRoutingId, m_parentRoutingId,
				gpiInputAction, inverted,
				SourceStatusIsIgnored, SourceIsEventTally);
		}

		public override EventModuleSettingsValueEventArgs CollateEventArgs()
		{
			return new GpiEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled, CurrentStatusBool,
				gpiInputAction, inverted,
				SourceStatusIsIgnored, SourceIsEventTally);
		}

		public override void UpdateData(int oldMajorVersion, int oldMinorVersion)
		{
			// Runs for data saved at version 1.1 or earlier, such as 0.x, 1.0 or 1.1, and leaves
			// 1.2 and later alone. The else-if keeps an Unknown value that was just mapped to
			// Latching from also being turned into Momentary. A stored Latching becomes Momentary.
			if ((oldMajorVersion < 1) || ((oldMajorVersion == 1) && (oldMinorVersion <= 1)))
			{
				if (gpiInputAction == GpiInputAction.Unknown)
				{
					gpiInputAction = GpiInputAction.Latching;
				}
				else if (gpiInputAction == GpiInputAction.Latching)
				{
					gpiInputAction = GpiInputAction.Momentary;
				}
			}
		}

		[ProtoContract]
		public class MenuItemEventArgsDriveConverter : EventSourceHostMemento
		{
			/// <summary>
			/// The protobuf tags 1 and 2 identify these fields in stored data and must stay the
			/// same for saved mementos to load.
			/// </summary>
			[ProtoMember(1)]
			private readonly GpiInputAction action;
			[ProtoMember(2)]
			private readonly bool inverted;

			public MenuItemEventArgsDriveConverter() { }
			public MenuItemEventArgsDriveConverter(int eventId, int moduleId,
					GpiInputAction gpiInputAction,
					bool inverted,
					bool sourceStatusIsIgnored, bool sourceIsEventTally)
				: base(eventId, moduleId, sourceStatusIsIgnored, sourceIsEventTally, false)
			{
				action			= gpiInputAction;
				this.inverted = inverted;
			}

			public GpiInputAction ResolveOptions => action;
			public bool IncreaseEmulator => inverted;
		}
	}
}
