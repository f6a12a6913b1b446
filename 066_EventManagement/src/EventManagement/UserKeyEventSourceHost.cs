/*
 * Ties a user key assigned to an event to that event's boolean status. Build obtains the key's
 * function from EventManager, then attaches to the parent event. AttachToEvent subscribes to the
 * event's name and tally changes and to the function's Triggered, but only when both are present.
 * Destroy removes those links. Key presses go through press, release and hold rules keyed on
 * UserKeyAction. Tally changes light the key's LED and, when SwitchFollowsEventTally is set, also
 * set the status.
 */
using ProtoBuf;
using PRIRORA.EventManagement;
using static PRIRORA.EventManagement.EventModuleHost;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;

namespace EventManagement {
    class UserKeyEventSourceHost : EventSourceHost {
        // props populated if we are built from a memento
        private UserKeyAction m_action;
        /// <summary>
        /// Status saved on the last switch edge that took the final branch of OnSwitchTriggered;
        /// Momentary and MomentaryMomentary releases toggle from it.
        /// </summary>
        private bool m_previousStatus;

        EventTriggerAssignerFunction m_function;
        Event m_event;
        private long m_lastActivationTimestamp;

        public UserKeyEventSourceHost(int eventRoutingId, int parentRoutingId, PRIRORA.Severity.SeverityTraceSource traceSource)
            : base(eventRoutingId, parentRoutingId, traceSource) {
            m_action = UserKeyAction.TriggerOnly;
        }

        protected override string DebugTracableTypeName {
            get { return "UserKeyEventSourceHost"; }
        }

        private void AttachToEvent(Event parentEvent) {
            // Attaching the same event again does nothing; moving from one event to another trips
            // the assert.
            if (m_event != parentEvent) {
                PriroraAssert.Assert((m_event == null), "UserKeyEventSource attaching to new event, but already attached to a different event");
                m_event = parentEvent;
                // Handlers are wired only when m_function already exists, which is why Build
                // creates it before attaching.
                if ((m_function != null) && (m_event != null)) {
                    m_event.NameChanged += OnEventNameChanged;
                    // Called once directly so the legend shows the event name at once, not only
                    // after the first rename.
                    OnEventNameChanged(m_event, null);
                    m_event.EventTallyStateChanged += OnEventTallyStateChanged;
                    m_function.SetInputValidity(InputValidity.VirtualSignal, true);
                    m_function.SetOutputValidity(OutputValidity.Standard, true);
                    m_function.Triggered += OnSwitchTriggered;
                }
            }
        }

        public override void Build() {
            base.Build();
            if (m_function == null) {
                // Created once and kept across Builds until Destroy clears it.
                m_function = Singleton<EventManager>.Instance.CloneBitmap(m_eventRoutingId, EventSourceType.Functional, 0);
            }
            // Looks up the event only when no memento or settings call has attached one yet.
            if (m_event == null) {    // First time
                // Attach to parent event
                Event parentEvent = Singleton<EventManager>.Instance.FindEventByRoutingId(m_eventRoutingId);
                if (parentEvent != null) {
                    AttachToEvent(parentEvent);
                }
            }
        }

        private void OnEventTallyStateChanged(object sender, EventArgs e) {
            if (e is BoolValueEventArgs status) {
                m_function?.SendToDisplays(status.BoolValue ? LedValueEventArgs.On : LedValueEventArgs.Off);
                if (SwitchFollowsEventTally) {
                    SetCurrentStatus(status);
                }
            }
        }

        private void OnEventNameChanged(object sender, EventArgs e) {
            if ((m_event != null) && (m_function != null)) {
                m_function.ReplaceLegends(new[] { m_event.Name }, true);
            }
        }

        public override void Destroy() {
            // Sets the function's validity back to Unknown and resets its legends, undoing what
            // AttachToEvent set, before unhooking the handler.
            if (m_function != null) {
                m_function.SetOutputValidity(OutputValidity.Unknown, true);
                m_function.SetInputValidity(InputValidity.Unknown, true);
                m_function.ResetLegends();
                m_function.Triggered -= OnSwitchTriggered;
                m_function = null;
            }
            if (m_event != null) {
                m_event.NameChanged -= OnEventNameChanged;
                m_event.EventTallyStateChanged -= OnEventTallyStateChanged;
                m_event = null;
            }
            base.Destroy();
        }

        private void OnSwitchTriggered(object sender, EventArgs e) {
            if (e is SwitchValueEventArgs switchEventArgs) {
                // Unknown and Hold values are dropped, since hold is measured here from
                // timestamps; Activate and TripleClick both count as activations.
                if ((switchEventArgs.SwitchValue != SwitchEventType.Unknown) && (switchEventArgs.SwitchValue != SwitchEventType.Hold)) {
                    // Accept valid switch values
                    var isActivation = (switchEventArgs.SwitchValue == SwitchEventType.Activate || switchEventArgs.SwitchValue == SwitchEventType.TripleClick);
                    // A release is held when it comes more than PressHoldDuration milliseconds
                    // after the last recorded edge.
                    var isHeld = !isActivation && Stopwatch.GetTimestamp() - m_lastActivationTimestamp > Stopwatch.Frequency * MouseTouchSettings.PressHoldDuration / 1000.0;
                    var status = CurrentStatus as BoolValueEventArgs;
                    var newStatus = status?.BoolValue ?? false;
                    // TriggerOnly toggles on each activation and ignores releases.
                    if (m_action == UserKeyAction.TriggerOnly) {
                        if (isActivation) {
                            newStatus = !newStatus;
                        }
                    } else if (m_action == UserKeyAction.Momentary && !isActivation && !isHeld) {
                        // Momentary, short release: inverse of the status saved at the press, so
                        // successive press-release pairs leave true, then false, then true.
                        newStatus = !m_previousStatus;
                    } else if (m_action == UserKeyAction.MomentaryMomentary && !isActivation && isHeld) {
                        // MomentaryMomentary, release after a hold: inverse of the saved status; a
                        // short release falls through and ends false.
                        newStatus = !m_previousStatus;
                    } else {
                        // Activations and remaining releases: status is true on activation and
                        // false on release, and the time is kept for the next hold check.
                        m_previousStatus = newStatus;
                        newStatus = isActivation;
                        m_lastActivationTimestamp = Stopwatch.GetTimestamp();
                    }
                    SetCurrentStatus(newStatus ? BoolValueEventArgs.True : BoolValueEventArgs.False);
                }
            }
        }

        public override void InvokeTest(bool on) {
            if (m_function != null) {
                // Needs a function, so nothing runs before Build; the sender is null.
                OnSwitchTriggered(null, on ? SwitchValueEventArgs.Press : SwitchValueEventArgs.Release);
            }
        }
        #region Serialization

        [ProtoContract()]
        public class UserKeyEventSourceHostMemento : EventSourceHostMemento {
            [ProtoMember(1)] private readonly UserKeyAction m_action;

            public UserKeyEventSourceHostMemento() {
            }

            /// <summary>
            /// The base gets false for the event-tally flag and keeps switchFollowsEventTally
            /// instead.
            /// </summary>
            public UserKeyEventSourceHostMemento(int eventRoutingId, int parentRoutingId, UserKeyAction action, bool sourceStatusIsIgnored, bool switchFollowsEventTally)
                : base(eventRoutingId, parentRoutingId, sourceStatusIsIgnored, false, switchFollowsEventTally) {
                m_action = action;
            }

            public UserKeyAction Action {
                get { return m_action; }
            }
        }


        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner) {
            base.ConfigureFromMemento(memento, owner);
            if (memento is UserKeyEventSourceHostMemento userKeyMemento) {
                // Attaches before the action is set; with a non-null owner, a later Build skips
                // its own event lookup.
                AttachToEvent(owner);
                m_action = userKeyMemento.Action;
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner) {
            base.ConfigureFromEventArgs(args, owner);
            if (args is UserKeyEventSourceSettingsValueEventArgs actionArgs) {
                AttachToEvent(owner);
                m_action = actionArgs.Action;
            }
        }

        public override EventModuleHostMemento CreateMemento() {
            return new UserKeyEventSourceHostMemento(m_eventRoutingId, m_parentRoutingId, m_action, SourceStatusIsIgnored, SwitchFollowsEventTally);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs() {
            return new UserKeyEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled, CurrentStatusBool, m_action, SourceStatusIsIgnored, SwitchFollowsEventTally);
        }

        #endregion
    }
}
