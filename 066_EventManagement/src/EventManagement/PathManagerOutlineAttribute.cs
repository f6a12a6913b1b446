/*
 * Drives an event's boolean source status from a panel user key reached through an assigner
 * function from the event manager. Build first obtains the assigner, then attaches to the event
 * with the same routing id. Attaching links the event's name to the key legend, its tally to the
 * key display, and the key's Triggered event to OnTriggered. OnTriggered applies the toggle or
 * momentary action and sets the status, and Destroy undoes the panel setup and the subscriptions.
 */
using System;
using System.Diagnostics;
using ProtoBuf;
using PRIRORA.AssignerLib;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace EventManagement
{
	class PathManagerOutlineAttribute : EventSourceHost
	{
		/// <summary>
		/// Protobuf snapshot whose member 1 is the key action, read back through CleanDevice.
		/// </summary>
		[ProtoContract]
		public class AddinScopeOutlineAttribute : EventSourceHostMemento
		{
			[ProtoMember(1)]
			readonly UserKeyAction action;

			public AddinScopeOutlineAttribute()
			{
			}

			public AddinScopeOutlineAttribute(
				int eventRoutingId,
				int parentRoutingId,
				UserKeyAction keyAction,
				bool sourceStatusIsIgnored,
				bool switchFollowsEventTally)
				: base(
					eventRoutingId,
					parentRoutingId,
					sourceStatusIsIgnored,
					false,
					switchFollowsEventTally)
			{
				action = keyAction;
			}

			public UserKeyAction CleanDevice { get { return action; } }
		}

		private UserKeyAction action;
		private EventTriggerAssignerFunction assignerFunction;
		private Event ownerEvent;
		/// <summary>
		/// Stopwatch ticks at the last recorded press; statusBeforePress is the status captured at
		/// that same moment.
		/// </summary>
		private long pressTimestamp;
		private bool statusBeforePress;

		public PathManagerOutlineAttribute(
			int eventRoutingId,
			int parentRoutingId,
			SeverityTraceSource traceSource)
			: base(eventRoutingId, parentRoutingId, traceSource)
		{
			action = UserKeyAction.Toggle;
		}

		protected override string DebugTracableTypeName { get { return "UserKeyEventSourceHost"; } }

		/// <summary>
		/// Re-attaching the same event does nothing, while attaching a different one asserts that
		/// none is attached yet. Subscriptions and panel validity are set up only if an assigner
		/// already exists; otherwise just the event reference is stored.
		/// </summary>
		private void AttachToEvent(Event owner)
		{
			if (ownerEvent != owner)
			{
				PriroraAssert.Assert(
					ownerEvent == null,
					"UserKeyEventSource attaching to new event, but already attached to a different event");

				ownerEvent = owner;
				if (assignerFunction != null && ownerEvent != null)
				{
					ownerEvent.NameChanged += OnEventNameChanged;
					// Shows the current name at once instead of waiting for the next rename.
					OnEventNameChanged(ownerEvent, null);
					ownerEvent.EventTallyStateChanged += OnEventTallyStateChanged;
					assignerFunction.SetInputValidity(InputValidity.NotOnPanel, true);
					assignerFunction.SetOutputValidity(OutputValidity.Unlimited, true);
					assignerFunction.Triggered += OnTriggered;
				}
			}
		}

		public override void Build()
		{
			base.Build();

			// The assigner is obtained before the event lookup so AttachToEvent can wire it up;
			// both steps are skipped when already done.
			if (assignerFunction == null)
			{
				assignerFunction = Singleton<EventManager>.Instance.ShowEditor(
					m_eventRoutingId,
					EventSourceType.UserKey,
					0);
			}

			if (ownerEvent == null)
			{
				Event e = Singleton<EventManager>.Instance.FindEventByRoutingId(m_eventRoutingId);
				if (e != null)
				{
					AttachToEvent(e);
				}
			}
		}

		void OnEventTallyStateChanged(object sender, EventArgs args)
		{
			BoolValueEventArgs e = args as BoolValueEventArgs;
			if (e != null)
			{
				assignerFunction?.SendToDisplays(e.BoolValue ? LedValueEventArgs.On : LedValueEventArgs.Off);

				if (SwitchFollowsEventTally)
					SetCurrentStatus(e);
			}
		}

		void OnEventNameChanged(object sender, EventArgs args)
		{
			if (ownerEvent != null && assignerFunction != null)
			{
				assignerFunction.ReplaceLegends(new string[] { ownerEvent.Name }, true);
			}
		}

		public override void Destroy()
		{
			// Nulling both fields below lets a later Build obtain an assigner and attach afresh.
			if (assignerFunction != null)
			{
				assignerFunction.SetOutputValidity(OutputValidity.Hidden, true);
				assignerFunction.SetInputValidity(InputValidity.Hidden, true);
				assignerFunction.ResetLegends();
				assignerFunction.Triggered -= OnTriggered;
				assignerFunction = null;
			}

			if (ownerEvent != null)
			{
				ownerEvent.NameChanged -= OnEventNameChanged;
				ownerEvent.EventTallyStateChanged -= OnEventTallyStateChanged;
				ownerEvent = null;
			}
			base.Destroy();
		}

		private void OnTriggered(object sender, EventArgs args)
		{
			SwitchValueEventArgs a = args as SwitchValueEventArgs;

			// LFE and RFE are ignored; LRE and RRE count as presses and any other value as a
			// release.
			if (
				a != null
				&& a.SwitchValue != SwitchEventType.LFE
				&& a.SwitchValue != SwitchEventType.RFE
				)
			{
				bool isPress = (a.SwitchValue == SwitchEventType.LRE || a.SwitchValue == SwitchEventType.RRE);
				// PressHoldDuration is treated as milliseconds: at 10,000,000 ticks per second and
				// a setting of 500, a release more than 5,000,000 ticks after the press is over
				// the hold.
				bool isOverHold = isPress == false
					&& (Stopwatch.GetTimestamp() - pressTimestamp) > (Stopwatch.Frequency * MouseTouchSettings.PressHoldDuration / 1000d);

				bool result = (CurrentStatus as BoolValueEventArgs)?.BoolValue == true;

				// Toggle flips the status on press; releases keep it.
				if (action == UserKeyAction.Toggle)
				{
					if (isPress)
					{
						result = !result;
					}
				}
				else if (action == UserKeyAction.ReleaseMomentary
					&& isPress == false
					&& isOverHold == false)
				{
					// A quick release latches the opposite of the pre-press status: from off, a
					// press turns on and a quick release keeps it on; the next press and quick
					// release turn it off.
					result = !statusBeforePress;
				}
				else if (action == UserKeyAction.PressMomentary
					&& isPress == false
					&& isOverHold)
				{
					// Only a long hold latches; a short release takes the branch below and
					// switches off.
					result = !statusBeforePress;
				}
				else
				{
					// Presses and releases not handled above record the current status and restart
					// the hold clock, then the status follows the key itself.
					statusBeforePress = result;
					result = isPress;
					pressTimestamp = Stopwatch.GetTimestamp();
				}

				SetCurrentStatus(result ? BoolValueEventArgs.True : BoolValueEventArgs.False);
			}
		}

		public override void InvokeTest(bool on)
		{
			if (assignerFunction != null)
			{
				// Replays a press or release through the same path as the panel key.
				OnTriggered(null, on ? SwitchValueEventArgs.Press : SwitchValueEventArgs.Release);
			}
		}

		public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
		{
			base.ConfigureFromMemento(memento, owner);
			AddinScopeOutlineAttribute a = memento as AddinScopeOutlineAttribute;
			if (a != null)
			{
				AttachToEvent(owner);
				action = a.CleanDevice;
			}
		}

		public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
		{
			base.ConfigureFromEventArgs(args, owner);
			UserKeyEventSourceSettingsValueEventArgs a = args as UserKeyEventSourceSettingsValueEventArgs;
			if (a != null)
			{
				AttachToEvent(owner);
				action = a.Action;
			}

		}

		public override EventModuleHostMemento CreateMemento()
		{
			return new AddinScopeOutlineAttribute(
				m_eventRoutingId,
				m_parentRoutingId,
				action,
				SourceStatusIsIgnored,
				SwitchFollowsEventTally);
		}

		public override EventModuleSettingsValueEventArgs CollateEventArgs()
		{
			return new UserKeyEventSourceSettingsValueEventArgs(
				m_eventRoutingId,
				m_parentRoutingId,
				IsEnabled,
				CurrentStatusBool,
				action,
				SourceStatusIsIgnored,
				SwitchFollowsEventTally
			);
		}
	}
}
