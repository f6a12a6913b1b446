/*
 * Turns switch presses from an assigner function into an on/off status for an event source,
 * following a configured key action. Build takes the assigner function out of the event manager by
 * routing id and attaches to the matching event. Attaching subscribes to the event's name and
 * tally changes and to the assigner's triggers, so legends follow the event name and displays
 * follow the tally. Configuration comes from a protobuf memento or from settings event args, and
 * is written back out through CreateMemento and CollateEventArgs. Destroy undoes the subscriptions
 * and validity changes before the base teardown.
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
    internal class MenuItemProviderActivityQueue : EventSourceHost
    {
        /// <summary>
        /// Key action from configuration; the constructor sets it to On, and it selects which
        /// branch of OnTriggered applies.
        /// </summary>
        UserKeyAction action;

        EventTriggerAssignerFunction assignerFunction;
        Event attachedEvent;
        /// <summary>
        /// Stopwatch tick count at the last press handled by the non-toggle branch of OnTriggered;
        /// a release compares against it to tell a long hold from a short one.
        /// </summary>
        long pressTimestamp;
        /// <summary>
        /// Status just before that press, so a later release can invert it.
        /// </summary>
        bool stateBeforePress;

        public MenuItemProviderActivityQueue(int eventRoutingId, int parentRoutingId, SeverityTraceSource traceSource) :
            base(
                eventRoutingId,
                parentRoutingId,
                traceSource)
        {
            action = UserKeyAction.On;
        }

        protected override string DebugTracableTypeName { get { return "UserKeyEventSourceHost"; } }

        void AttachToEvent(Event ownerEvent)
        {
            // Attaching to the same event again does nothing; attaching to a different event while
            // already attached fails the assertion.
            if (attachedEvent != ownerEvent)
            {
                PriroraAssert.Assert(attachedEvent == null, "UserKeyEventSource attaching to new event, but already attached to a different event");

                attachedEvent = ownerEvent;

                // Subscriptions and validity changes happen only if the assigner function is
                // already set when the event is attached; otherwise the event is stored with no
                // handlers.
                if (assignerFunction != null && attachedEvent != null)
                {
                    attachedEvent.NameChanged += OnEventNameChanged;
                    // Called once directly so the legend shows the current name at once rather
                    // than after the first rename.
                    OnEventNameChanged(attachedEvent, null);

                    attachedEvent.EventTallyStateChanged += OnEventTallyStateChanged;
                    assignerFunction.SetInputValidity(InputValidity.ValueInput, true);
                    assignerFunction.SetOutputValidity(OutputValidity.TriggerOutput, true);
                    assignerFunction.Triggered += OnTriggered;
                }
            }
        }

        public override void Build()
        {
            base.Build();

            if (assignerFunction == null)
            {
                // Fetched only when none is held, so repeated Build calls keep the first assigner
                // function.
                assignerFunction = EventManager.Instance.RemoveProcess(m_eventRoutingId, EventSourceType.AssignerFunction, 0);
            }

            if (attachedEvent == null)
            {
                var e = EventManager.Instance.FindEventByRoutingId(m_eventRoutingId);
                if (e != null)
                {
                    AttachToEvent(e);
                }
            }
        }

        void OnEventTallyStateChanged(object sender, EventArgs args)
        {
            // Only boolean tally changes are acted on; the null-conditional skips the display
            // update when no assigner function is held.
            if (args is BoolValueEventArgs e)
            {
                ((AssignableFunction)assignerFunction)?.SendToDisplays(e.BoolValue ? LedValueEventArgs.On : LedValueEventArgs.Off);

                if (SwitchFollowsEventTally)
                {
                    SetCurrentStatus(e);
                }
            }
        }

        void OnEventNameChanged(object sender, EventArgs args)
        {
            if (attachedEvent != null && assignerFunction != null)
            {
                assignerFunction.ReplaceLegends(new[] { attachedEvent.Name }, true);
            }
        }

        public override void Destroy()
        {
            if (assignerFunction != null)
            {
                // Restores boolean input and output validity and default legends before unhooking,
                // then clears the field so InvokeTest and the tally handler see no assigner.
                assignerFunction.SetOutputValidity(OutputValidity.BoolOutput, true);
                assignerFunction.SetInputValidity(InputValidity.BoolInput, true);
                assignerFunction.ResetLegends();

                assignerFunction.Triggered -= OnTriggered;
                assignerFunction = null;
            }

            if (attachedEvent != null)
            {
                attachedEvent.NameChanged -= OnEventNameChanged;
                attachedEvent.EventTallyStateChanged -= OnEventTallyStateChanged;
                attachedEvent = null;
            }

            // Base teardown runs last, after this host has released the event and the assigner.
            base.Destroy();
        }

        void OnTriggered(object sender, EventArgs args)
        {
            // PressOnly and ReleaseOnly switch events are ignored entirely.
            if (args is SwitchValueEventArgs e && e.SwitchValue != SwitchEventType.ReleaseOnly
                                               && e.SwitchValue != SwitchEventType.PressOnly)
            {
                var activates = e.SwitchValue == SwitchEventType.Press
                                || e.SwitchValue == SwitchEventType.ShortPulse;
                // Only releases can count as held long. The threshold converts PressHoldDuration
                // milliseconds to Stopwatch ticks: at 10,000,000 ticks per second and a 500 ms
                // duration, more than 5,000,000 ticks since pressTimestamp is a long hold.
                var heldLong =
                    !activates && (double) (Stopwatch.GetTimestamp() - pressTimestamp) >
                    Stopwatch.Frequency * MouseTouchSettings.PressHoldDuration / 1000d;
                var state = CurrentStatus is BoolValueEventArgs status && status.BoolValue;

                // In On mode each press or short pulse toggles the state and every other event leaves it as it
                // is.
                if (action == UserKeyAction.On)
                {
                    if (activates)
                    {
                        state = !state;
                    }
                }
                else if (action == UserKeyAction.ReleaseOff && !activates
                                                            && !heldLong
                    || action == UserKeyAction.PressOff && !activates
                    && heldLong)
                {
                    // Because && binds tighter than ||, this branch means a short release in
                    // ReleaseOff mode or a long release in PressOff mode, and either inverts the
                    // status from before the press. In ReleaseOff mode starting off, a press gives
                    // true and stores false, then a quick release gives !false = true, so a tap
                    // latches on.
                    state = !stateBeforePress;
                }
                else
                {
                    // All other cases land here, including presses in ReleaseOff or PressOff mode:
                    // record the prior status and the time, and set the status to whether the
                    // switch is down. In PressOff mode a short release also lands here and gives
                    // false, so a short press acts momentarily.
                    stateBeforePress = state;
                    state = activates;
                    pressTimestamp = Stopwatch.GetTimestamp();
                }

                SetCurrentStatus(state
                                     ? BoolValueEventArgs.True
                                     : (ValueEventArgs) BoolValueEventArgs.False);
            }
        }

        /// <summary>
        /// Invoke an atomic press or release event
        /// </summary>
        /// <param name="on">true to invoke a press, false to invoke a release</param>
        public override void InvokeTest(bool on)
        {
            // Test invocations go through OnTriggered, so they follow the configured action;
            // nothing happens without an assigner function.
            if (assignerFunction != null)
            {
                OnTriggered(null,
                            on ? SwitchValueEventArgs.Press : SwitchValueEventArgs.Release);
            }
        }

        public override void ConfigureFromMemento(EventModuleHostMemento memento,
                                                    Event owner,
                                                    bool isFromFileImport)
        {
            base.ConfigureFromMemento(memento, owner, isFromFileImport);

            // Only this host's memento type carries an action; other memento types leave the
            // action unchanged and skip attaching.
            if (memento is ResourceLayoutActivityQueue e)
            {
                AttachToEvent(owner);
                action = e.InsertStream;
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args,
                                                     Event owner)
        {
            base.ConfigureFromEventArgs(args, owner);

            if (args is UserKeyEventSourceSettingsValueEventArgs e)
            {
                AttachToEvent(owner);
                action = e.Action;
            }
        }

        public override EventModuleHostMemento CreateMemento()
        {
            // Stores the action with the base flags; IsEnabled and the current status are not
            // passed here, unlike in CollateEventArgs.
            return new ResourceLayoutActivityQueue(m_eventRoutingId,
                                                    m_parentRoutingId,
                                                    action,
                                                    SourceStatusIsIgnored,
                                                    SwitchFollowsEventTally);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new UserKeyEventSourceSettingsValueEventArgs(m_eventRoutingId,
                                                                 m_parentRoutingId,
                                                                 IsEnabled,
                                                                 CurrentStatusBool,
                                                                 action,
                                                                 SourceStatusIsIgnored,
                                                                 SwitchFollowsEventTally);
        }

        /// <summary>
        /// Protobuf memento that stores the key action as field 1; the parameterless constructor is
        /// there for deserialization.
        /// </summary>
        [ProtoContract]
        public class ResourceLayoutActivityQueue : EventSourceHostMemento
        {
            [ProtoMember(1)]
            readonly UserKeyAction action;

            public ResourceLayoutActivityQueue()
            {
            }

            public ResourceLayoutActivityQueue(int eventRoutingId,
                                                int parentRoutingId,
                                                UserKeyAction action,
                                                bool sourceStatusIsIgnored,
                                                bool switchFollowsEventTally) :
                base(eventRoutingId,
                     parentRoutingId,
                     sourceStatusIsIgnored,
                     false,
                     switchFollowsEventTally)
            {
                this.action = action;
            }

            /// <summary>
            /// Exposes the stored action, which ConfigureFromMemento reads back into the host.
            /// </summary>
            public UserKeyAction InsertStream
            {
                get { return action; }
            }
        }
    }
}
