/*
 * Turns switch signals from a trigger function into an on/off CurrentStatus for an event source.
 * Build creates the trigger function through the EventManager singleton and looks up the owning
 * event by routing id. SetTriggerEvent then mirrors the event's name into the trigger's labels and
 * subscribes to Triggered, whose handler applies the key action. Destroy undoes that wiring. The
 * memento and the settings args carry only the key action.
 */
using System;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.UtilsLib;

namespace EventManagement
{
	internal class DatabaseTokenActivityService : EventSourceHost
	{
		/// <summary>
		/// Defaults to Press in the constructor and decides how each press and release maps to the
		/// status.
		/// </summary>
		UserKeyAction m_eKeyAction;
		EventTriggerAssignerFunction m_trigger;
		Event m_event;
		/// <summary>
		/// Stopwatch ticks of the last press or accepted release, compared with the hold time when
		/// a release arrives.
		/// </summary>
		long m_lLastPressTimestamp;

		[ProtoBuf.ProtoContract]
		public class MemoryContextActivityService : EventSourceHostMemento
		{
			[ProtoBuf.ProtoMember(1)]
			readonly UserKeyAction m_eKeyAction;

			public MemoryContextActivityService() { }

			public MemoryContextActivityService(int nEventId, int nNextEventId, UserKeyAction eKeyAction) : base(nEventId, nNextEventId)
			{
				m_eKeyAction = eKeyAction;
			}

			public UserKeyAction KeyAction { get { return m_eKeyAction; } }
		}

		public DatabaseTokenActivityService(int nEventId, int nNextEventId) : base(nEventId, nNextEventId)
		{
			m_eKeyAction = UserKeyAction.Press;
		}
		
		/// <summary>
		/// Always stores the event, but wires labels, validity and the Triggered handler only when
		/// both trigger and event exist. Configure calls made before Build therefore only record
		/// the event, and Build completes the wiring.
		/// </summary>
		void SetTriggerEvent(Event e)
		{
			m_event = e;

			if (m_trigger != null && m_event != null)
			{
				m_event.NameChanged += EventNameChanged;
				// Runs the handler once so the labels show the current name at once, not only
				// after the next rename.
				EventNameChanged(m_event, null);
				m_trigger.SetInputValidity (InputValidity.NameWithCurrentState, true);
				m_trigger.SetOutputValidity (OutputValidity.Current, true);
				m_trigger.Triggered += ProcessTriggerAssignerFunctionSignal;
			}
		}

		public override void Build()
		{
			base.Build();

			if (m_trigger == null)
			{
				m_trigger = Singleton<EventManager>.Instance.CreateTriggerFunction(m_eventRoutingId);
				// Wires an event that was stored before the trigger existed.
				if (m_event != null) SetTriggerEvent(m_event);
			}
			
			// With no event supplied by configuration, falls back to the event registered under
			// this host's routing id.
			if (m_event == null)
			{
				Event e = Singleton<EventManager>.Instance.FindEventByRoutingId(m_eventRoutingId);
				if (e != null)
				{
					SetTriggerEvent(e);
				}
			}

		}

		private void EventNameChanged(object sender, EventArgs e)
		{
			if (m_event != null && m_trigger != null)
			{
				m_trigger.SetIncomingTextLabels(new[] { m_event.Name }, true);
			}
		}

		public override void Destroy()
		{
			if (m_trigger != null)
			{
				m_trigger.SetOutputValidity (OutputValidity.None, true);
				m_trigger.SetInputValidity (InputValidity.None, true);
				m_trigger.ResetIncomingTextLabels();
				m_trigger.Triggered -= ProcessTriggerAssignerFunctionSignal;
				m_trigger = null;
			}

			if (m_event != null)
			{
				m_event.NameChanged -= EventNameChanged;
				m_event = null;
			}

			base.Destroy();
		}

		private void ProcessTriggerAssignerFunctionSignal(object sender, EventArgs e)
		{
			SwitchValueEventArgs args = e as SwitchValueEventArgs;
			// None and NoEvent are ignored. Press and Instant count as a press, and every other
			// value counts as a release.
			if (args != null && args.SwitchValue != SwitchEventType.None && args.SwitchValue != SwitchEventType.NoEvent)
			{
				bool isPress = args.SwitchValue == SwitchEventType.Press || args.SwitchValue == SwitchEventType.Instant;
				// In Press mode releases are dropped, so only presses reach the toggle below.
				if (m_eKeyAction != UserKeyAction.Press || isPress)
				{
					// Any status that is not a true BoolValueEventArgs, including none, reads as
					// off.
					Boolean isOn = CurrentStatus is BoolValueEventArgs && ((BoolValueEventArgs)CurrentStatus).BoolValue;
					
					if (m_eKeyAction == UserKeyAction.Press)
					{
						isOn = !isOn;
					}
					else
					{
						bool isPressAndHold = false;

						// PressHoldDuration is scaled by Frequency/1000 into ticks, so it is
						// treated as milliseconds. For example, 500 with a Frequency of 10,000,000
						// gives a 5,000,000-tick threshold.
						if (!isPress)
						{
							// Check we are HOLDING the button (e.g., press to key on, but then lift)
							isPressAndHold = System.Diagnostics.Stopwatch.GetTimestamp() - m_lLastPressTimestamp > System.Diagnostics.Stopwatch.Frequency * MouseTouchSettings.PressHoldDuration / 1000.0;
						}

						// In PressAndHold mode a release that comes after the hold time is
						// skipped, so a long hold stays latched on; a short tap turns it off on
						// release.
						if (isPress || m_eKeyAction != UserKeyAction.PressAndHold || !isPressAndHold)
						{
							isOn = isPress;
							// Both presses and accepted releases restart the hold timer.
							m_lLastPressTimestamp = System.Diagnostics.Stopwatch.GetTimestamp();
						}
					}

					CurrentStatus = isOn ? BoolValueEventArgs.True : BoolValueEventArgs.False;
				}
			}
		}
		
		/// <summary>
		/// Feeds a synthetic Press or Release through the normal handler, but only once Build has
		/// created the trigger.
		/// </summary>
		public override void InvokeTest(Boolean on)
		{
			if (m_trigger != null)
			{
				ProcessTriggerAssignerFunctionSignal(null, on ? SwitchValueEventArgs.Press : SwitchValueEventArgs.Release);
			}
		}

		public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner)
		{
			MemoryContextActivityService _memento = memento as MemoryContextActivityService;
			if (_memento != null)
			{
				SetTriggerEvent(owner);
				// A memento of another type leaves both the event and the key action untouched.
				m_eKeyAction = _memento.KeyAction;
			}
		}

		public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
		{
			UserKeyEventSourceSettingsValueEventArgs mementoArgs = args as UserKeyEventSourceSettingsValueEventArgs;
			if (mementoArgs != null)
			{
				SetTriggerEvent(owner);
				m_eKeyAction = mementoArgs.Action;
			}
		}

		public override EventModuleHost.EventModuleHostMemento CreateMemento()
		{
			// Saves the routing ids and key action. The event and trigger are rebuilt on the next
			// Build.
			return new MemoryContextActivityService(m_eventRoutingId, m_parentRoutingId, m_eKeyAction);
		}

		public override EventModuleSettingsValueEventArgs CollateEventArgs()
		{
			return new UserKeyEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, m_eKeyAction);
		}
	}
}
