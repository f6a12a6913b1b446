/*
 * Drives an event's on/off source status from a user key, a local trigger function obtained from
 * EventManager. Build enables the trigger function for this routing id and attaches to the
 * matching event. Attaching subscribes to the event's name and tally changes and to the key's
 * Triggered events, so the key shows the event name as its legend and its LED follows the tally.
 * Each key event becomes a new status through the configured UserKeyAction, using the press time
 * and the status before the press. Destroy clears validity and legends and removes the
 * subscriptions.
 */
using System;
using System.Diagnostics;
using ProtoBuf;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace EventManagement
{
    internal class UserKeyEventSourceHost
        : EventSourceHost
    {
        private UserKeyAction m_action;
        private EventTriggerAssignerFunction m_triggerFunction;

        /// <summary>
        /// Set by AttachToEvent and cleared by Destroy.
        /// </summary>
        private Event m_event;

        /// <summary>
        /// Stopwatch ticks at the last key event handled by the momentary branch, used to tell a
        /// hold from a tap.
        /// </summary>
        private long m_pressTimestamp;
        /// <summary>
        /// Status just before that event. The tap and hold toggles invert this value rather than
        /// the true value the press itself set.
        /// </summary>
        private bool m_statusBeforePress;

        public UserKeyEventSourceHost(int eventRoutingId, int parentRoutingId, SeverityTraceSource traceSource)
            : base(eventRoutingId, parentRoutingId, traceSource)
        {
            // Action used until one is configured.
            m_action = UserKeyAction.Toggle;
        }

        protected override string DebugTracableTypeName
        {
            get { return "UserKeyEventSourceHost"; }
        }

        /// <summary>
        /// Does nothing when owner is already attached, so repeated configure calls do not
        /// subscribe twice. Subscriptions are made only if the trigger function already exists;
        /// otherwise only m_event is stored. Attaching to a second, different event trips the
        /// assert.
        /// </summary>
        private void AttachToEvent(Event owner)
        {
            if (m_event != owner)
            {
                PriroraAssert.Assert(m_event == null, "UserKeyEventSource attaching to new event, but already attached to a different event");

                m_event = owner;

                if (m_triggerFunction != null && m_event != null)
                {
                    m_event.NameChanged += new EventHandler(OnEventNameChanged);
                    // Pushes the current name as the legend at once instead of waiting for the
                    // first rename.
                    OnEventNameChanged(m_event, null);
                    m_event.EventTallyStateChanged += new EventHandler(OnEventTallyStateChanged);
                    m_triggerFunction.SetInputValidity(InputValidity.Continuous, true);
                    m_triggerFunction.SetOutputValidity(OutputValidity.Continuous, true);
                    m_triggerFunction.Triggered += new EventHandler(OnTriggered);
                }
            }
        }

        public override void Build()
        {
            base.Build();

            if (m_triggerFunction == null)
            {
                // Requested once. Later Build calls reuse it until Destroy clears it.
                m_triggerFunction = EventManager.Instance.EnableDevice(m_eventRoutingId, EventSourceType.LocalTrigger, 0);
            }

            // If the host was not configured with an owner, the event is looked up by routing id.
            // If none is found, the host stays unattached.
            if (m_event == null)
            {
                Event existingEvent = EventManager.Instance.FindEventByRoutingId(m_eventRoutingId);

                if (existingEvent != null)
                {
                    AttachToEvent(existingEvent);
                }
            }
        }

        /// <summary>
        /// Only BoolValueEventArgs are acted on. The key LED is set from the tally, and when
        /// SwitchFollowsEventTally is set the source status copies it as well.
        /// </summary>
        private void OnEventTallyStateChanged(object sender, EventArgs args)
        {
            BoolValueEventArgs valueArgs = args as BoolValueEventArgs;

            if (valueArgs != null)
            {
                if (m_triggerFunction != null)
                {
                    m_triggerFunction.SendToDisplays(valueArgs.BoolValue
                                                    ? (ValueEventArgs) LedValueEventArgs.On
                                                    : LedValueEventArgs.Off);
                }

                if (SwitchFollowsEventTally)
                {
                    SetCurrentStatus(valueArgs);
                }
            }
        }

        private void OnEventNameChanged(object sender, EventArgs args)
        {
            if (m_event != null && m_triggerFunction != null)
            {
                m_triggerFunction.ReplaceLegends(new[]
                                     {
                                         m_event.Name
                                     }, true);
            }
        }

        /// <summary>
        /// The trigger function is reset and dropped, then the event subscriptions are removed.
        /// Both fields are nulled, so a later Build requests a fresh trigger function and attaches
        /// again.
        /// </summary>
        public override void Destroy()
        {
            if (m_triggerFunction != null)
            {
                m_triggerFunction.SetOutputValidity(OutputValidity.None, true);
                m_triggerFunction.SetInputValidity(InputValidity.None, true);
                m_triggerFunction.ResetLegends();
                m_triggerFunction.Triggered -= new EventHandler(OnTriggered);
                m_triggerFunction = null;
            }

            if (m_event != null)
            {
                m_event.NameChanged -= new EventHandler(OnEventNameChanged);
                m_event.EventTallyStateChanged -= new EventHandler(OnEventTallyStateChanged);
                m_event = null;
            }

            base.Destroy();
        }

        /// <summary>
        /// Multi-tap gesture markers are ignored, and Release and AbortGesture both count as a
        /// release. Toggle flips the status on release. TapToggle inverts the pre-press status on a
        /// non-release event within the hold time, and TapHoldToggle does so on one after it. Every
        /// case not taken by those branches acts as momentary: true on press, false on release.
        /// </summary>
        private void OnTriggered(object sender, EventArgs args)
        {
            SwitchValueEventArgs eventArgs = args as SwitchValueEventArgs;

            if (eventArgs != null)
            {
                if (eventArgs.SwitchValue != SwitchEventType.StartMultiTapGesture &&
                    eventArgs.SwitchValue != SwitchEventType.EndMultiTapGesture)
                {
                    bool isRelease =
                        (eventArgs.SwitchValue == SwitchEventType.Release ||
                         eventArgs.SwitchValue == SwitchEventType.AbortGesture);

                    // The hold time converts PressHoldDuration from milliseconds to Stopwatch
                    // ticks. Example: at a Frequency of 10,000,000 ticks per second and a duration
                    // of 500, a hold needs more than 5,000,000 ticks since m_pressTimestamp.
                    bool isHold = (!isRelease &&
                                   Stopwatch.GetTimestamp() - m_pressTimestamp >
                                   Stopwatch.Frequency * MouseTouchSettings.PressHoldDuration / 1000.0);

                    BoolValueEventArgs currentStatus = CurrentStatus as BoolValueEventArgs;
                    // No status yet, or a status that is not a bool, counts as off.
                    bool bValue = currentStatus != null && currentStatus.BoolValue;

                    if (m_action == UserKeyAction.Toggle)
                    {
                        // For Toggle the press leaves the status unchanged, and only the release
                        // flips it.
                        if (isRelease)
                        {
                            bValue = !bValue;
                        }
                    }
                    else if (m_action == UserKeyAction.TapToggle && !isRelease && !isHold)
                    {
                        bValue = !m_statusBeforePress;
                    }
                    else if (m_action == UserKeyAction.TapHoldToggle && !isRelease && isHold)
                    {
                        bValue = !m_statusBeforePress;
                    }
                    else
                    {
                        // This branch is the only place m_statusBeforePress and m_pressTimestamp
                        // are refreshed, which the tap actions rely on for their next event.
                        m_statusBeforePress = bValue;
                        bValue = !isRelease;
                        m_pressTimestamp = Stopwatch.GetTimestamp();
                    }

                    SetCurrentStatus(bValue ? BoolValueEventArgs.True : BoolValueEventArgs.False);
                }
            }
        }

        /// <summary>
        /// Has effect only after Build has obtained the trigger function. It feeds a synthetic
        /// press or release through the same path as real key events.
        /// </summary>
        public override void InvokeTest(bool on)
        {
            if (m_triggerFunction != null)
            {
                EventArgs testArgs = on ? SwitchValueEventArgs.Press : SwitchValueEventArgs.Release;
                OnTriggered(null, testArgs); 
            }
        }

        public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner)
        {
            base.ConfigureFromMemento(memento, owner);

            UserKeyEventSourceHost.UserKeyEventSourceHostMemento localTriggerMemento = memento as UserKeyEventSourceHost.UserKeyEventSourceHostMemento;

            if (localTriggerMemento != null)
            {
                // Attaches before reading the action. If Build already attached to this same
                // event, this does nothing.
                AttachToEvent(owner);
                m_action = localTriggerMemento.Action;
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            base.ConfigureFromEventArgs(args, owner);

            UserKeyEventSourceSettingsValueEventArgs modifyEventArgs = args as UserKeyEventSourceSettingsValueEventArgs;

            if (modifyEventArgs != null)
            {
                AttachToEvent(owner);
                m_action = modifyEventArgs.Action;
            }
        }

        /// <summary>
        /// Beyond the base settings, only the action is stored. The event is attached again on
        /// restore from the owner passed in or by routing id in Build.
        /// </summary>
        public override EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            return
                new UserKeyEventSourceHost.UserKeyEventSourceHostMemento(
                    m_eventRoutingId,
                    m_parentRoutingId,
                    m_action,
                    SourceStatusIsIgnored,
                    SwitchFollowsEventTally);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return
                new UserKeyEventSourceSettingsValueEventArgs(
                    m_eventRoutingId,
                    m_parentRoutingId,
                    m_action,
                    SourceStatusIsIgnored,
                        SwitchFollowsEventTally);
        }

	    /// <summary>
	    /// protobuf-net snapshot. Tag 1 holds the action and must stay stable for stored data.
	    /// </summary>
	    [ProtoContract]
        public class UserKeyEventSourceHostMemento
            : EventSourceHostMemento
        {
		[ProtoMember(1)]
            private readonly UserKeyAction m_action;

            /// <summary>
            /// Used by deserialization. m_action keeps its default until filled.
            /// </summary>
            public UserKeyEventSourceHostMemento()
            {
            }

            /// <summary>
            /// Passes false in the position where MidiInputEventSourceHostMemento passes
            /// sourceIsEventTally, so that flag is never stored for user keys.
            /// </summary>
            public UserKeyEventSourceHostMemento(int eventRoutingId, int parentRoutingId, UserKeyAction action, bool sourceStatusIsIgnored, bool switchFollowsEventTally)
                : base(eventRoutingId, parentRoutingId, sourceStatusIsIgnored, false, switchFollowsEventTally)
            {
                m_action = action;
            }

            public UserKeyAction Action
            {
                get { return (m_action); }
            }
        }
    }
}
