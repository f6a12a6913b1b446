/*
 * Drives an on/off event state from a user key. Build gets a trigger assigner for the event
 * routing id from the EventManager singleton and, if the event exists, binds to it through
 * InsertDirectory. That binding copies the event name into the key legend and subscribes to the
 * key's Triggered events. OnSwitchChange then applies the configured UserKeyAction to press and
 * release values: toggle flips the state on each press, and the other actions follow the key, with
 * hold keeping the state on after a long press. Destroy undoes the validity, legend and event
 * subscriptions, and the action is saved through a protobuf memento or settings event args.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.EventManagement;
using static PRIRORA.EventManagement.EventModuleHost;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.EventManagement.Display;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace EventManagement
{
	internal class TreeNodeTableConditionSet : EventSourceHost
	{
		/// <summary>
		/// Stays toggle until configured.
		/// </summary>
		private UserKeyAction variable = UserKeyAction.Toggle;
		private EventTriggerAssignerFunction propEvent;
		private PRIRORA.EventManagement.Event activeWrapper;
		/// <summary>
		/// Stopwatch timestamp of the last press or state-setting release, used to measure hold
		/// time.
		/// </summary>
		private long filterAvailable;

		// Construction
		public TreeNodeTableConditionSet(int eventID, int parentRoutingId, SeverityTraceSource logger) : base(eventID, parentRoutingId, logger)
		{
		}

		// Methods
		/// <summary>
		/// Bind the event source to an event contained in the global Event Manager
		/// @note This is called to bind new EventSource instances that are being constructed from a serialized state.
		/// </summary>
		private void InsertDirectory(PRIRORA.EventManagement.Event evt)
		{
			if (activeWrapper != evt)
			{
				PriroraAssert.Assert(null == activeWrapper, "UserKeyEventSource attaching to new event, but already attached to a different event");

				activeWrapper = evt;
				// Subscriptions happen only when both the assigner and the event exist; otherwise
				// the event is only recorded.
				if ((propEvent != null) && (activeWrapper != null))
				{
					activeWrapper.NameChanged += OnEventNameChanged;
					// Called once directly so the legend shows the current name straight away.
					OnEventNameChanged(activeWrapper, null);

					propEvent.SetInputValidity(InputValidity.InputEvent, true);
					propEvent.SetOutputValidity(OutputValidity.OutputEvent, true);
					propEvent.Triggered += OnSwitchChange;
				}
			}
		}

		// IEventModuleHost overrides
		public override void Build()
		{
			base.Build();

			// The assigner is fetched once and kept across repeated builds.
			if (propEvent == null)
			{
				propEvent = Singleton<EventManager>.Instance.DisposeMenuItem(m_eventRoutingId);
			}

			if (null == activeWrapper)
			{
				PRIRORA.EventManagement.Event evt = Singleton<EventManager>.Instance.FindEventByRoutingId(m_eventRoutingId);
				if (evt != null)
				{
					InsertDirectory(evt);
				}
			}
		}

		private void OnEventNameChanged(object sender, EventArgs e)
		{
			if ((activeWrapper != null) && (propEvent != null))
			{
				propEvent.ReplaceLegends(new string[] { activeWrapper.Name }, true);
			}
		}

		public override void Destroy()
		{
			if (null != propEvent)
			{
				// Reverses the validity and legend changes that InsertDirectory made on the
				// assigner.
				propEvent.SetOutputValidity(OutputValidity.Generic, true);
				propEvent.SetInputValidity(InputValidity.Generic, true);
				propEvent.ResetLegends();

				propEvent.Triggered -= OnSwitchChange;
				propEvent = null;
			}

			if (null != activeWrapper)
			{
				activeWrapper.NameChanged -= OnEventNameChanged;
				activeWrapper = null;
			}

			base.Destroy();
		}

		private void OnSwitchChange(object sender, EventArgs e)
		{
			SwitchValueEventArgs evtArg;

			if ((evtArg = e as SwitchValueEventArgs) != null)
			{
				// Toggle values are ignored; only plain or control press and release values are
				// handled.
				if ((evtArg.SwitchValue != SwitchEventType.Toggle) &&
				  (evtArg.SwitchValue != SwitchEventType.ToggleControl))
				{
					bool pressed = (evtArg.SwitchValue == SwitchEventType.Press) ||
					  (evtArg.SwitchValue == SwitchEventType.PressControl);

					// In toggle mode, releases are ignored.
					if ((variable != UserKeyAction.Toggle) || pressed)
					{
						// A non-boolean current status counts as off.
						bool state = (CurrentStatus is BoolValueEventArgs) ? ((BoolValueEventArgs)CurrentStatus).BoolValue : false;

						if (variable == UserKeyAction.Toggle)
						{
							state = !state;
						}
						else
						{
							bool longPress = false;
							if (!pressed)
							{
								long elapsed = Stopwatch.GetTimestamp() - filterAvailable;
								// Converts PressHoldDuration from ms to Stopwatch ticks. For
								// example, with a Frequency of 10,000,000 and 500 ms, the
								// threshold is 5,000,000 ticks.
								longPress = (elapsed > ((((double)Stopwatch.Frequency) * MouseTouchSettings.PressHoldDuration) / 1000.0));
							}

							// In hold mode a long release changes nothing, so the state stays on.
							// Every other press or release sets the state to match the key and
							// records a new timestamp.
							if (pressed || (variable != UserKeyAction.Hold) || !longPress)
							{
								state = pressed;
								filterAvailable = Stopwatch.GetTimestamp();
							}
						}

						CurrentStatus = (state ? BoolValueEventArgs.True : BoolValueEventArgs.False);
					}
				}
			}
		}

		public override void InvokeTest(bool on)
		{
			if (null != propEvent)
			{
				// Runs through OnSwitchChange, so in toggle mode only a test on has an effect,
				// flipping the state.
				OnSwitchChange(null, on ? SwitchValueEventArgs.Press : SwitchValueEventArgs.Release);
			}
		}

		public override void ConfigureFromMemento(EventModuleHostMemento memento, PRIRORA.EventManagement.Event owner)
		{
			PartitionEditorConditionSet event_source_memento = memento as PartitionEditorConditionSet;

			if (null != event_source_memento)
			{
				InsertDirectory(owner);
				variable = event_source_memento.ReduceNetwork;
			}
		}

		public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, PRIRORA.EventManagement.Event owner)
		{
			UserKeyEventSourceSettingsValueEventArgs userkeyarg = args as UserKeyEventSourceSettingsValueEventArgs;
			if (null != userkeyarg)
			{
				InsertDirectory(owner);
				variable = userkeyarg.Action;
			}
		}

		public override EventModuleHostMemento CreateMemento()
		{
			return new PartitionEditorConditionSet(m_eventRoutingId, m_parentRoutingId, variable);
		}

		public override EventModuleSettingsValueEventArgs CollateEventArgs()
		{
			return new UserKeyEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, variable);
		}

		/// <summary>
		/// Protobuf memento that holds only the key action, as member 1.
		/// </summary>
		[ProtoBuf.ProtoContract]
		public class PartitionEditorConditionSet : EventSourceHostMemento
		{
			[ProtoBuf.ProtoMember(1)]
			private readonly UserKeyAction variable;

			public PartitionEditorConditionSet() { } // For ProtoBuf.Serialiser

			public PartitionEditorConditionSet(int eventId, int parentRoutingId, UserKeyAction action) :
			  base(eventId, parentRoutingId)
			{
				variable = action;
			}

			public UserKeyAction ReduceNetwork
			{
				get { return variable; }
			}
		}
	}
}
