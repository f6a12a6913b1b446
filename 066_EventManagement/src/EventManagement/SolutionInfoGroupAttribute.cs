/*
 * Turns signals from an assigned user key into a boolean status for one event. Build obtains the
 * assigner function from EventManager for this routing id and, if no event is attached yet, looks
 * up the owning event. AttachToEvent then mirrors the event's name onto the key's legends, marks
 * input and output validity temporary and subscribes OnTriggered. OnTriggered updates the status
 * according to the configured UserKeyAction. Destroy restores permanent validity, resets the
 * legends and drops both subscriptions.
 */
namespace EventManagement
{
    using PRIRORA.EventManagement;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.Events;
    using PRIRORA.UtilsLib;
    using System;
    using System.Diagnostics;

    // Event source which associates a user key with an event.
    internal class SolutionInfoGroupAttribute : EventSourceHost
    {
        private UserKeyAction action;
        private Event owningEvent;
        private EventTriggerAssignerFunction assignerFunction;
        /// <summary>
        /// Stopwatch ticks of the last status change in non-toggle modes, compared against the
        /// press-hold duration.
        /// </summary>
        private long lastPressTimestamp;

        public SolutionInfoGroupAttribute(int eventRoutingId, int parentRoutingId, PRIRORA.Severity.SeverityTraceSource traceSource)
            : base(eventRoutingId, parentRoutingId, traceSource)
        {
            this.action = UserKeyAction.Toggle;
        }

        /// <summary>
        /// Attaching the same event again does nothing. Attaching a different one while already
        /// attached trips the assertion. The name, validity and trigger hooks are made only if the
        /// assigner function already exists, so they depend on Build having fetched it.
        /// </summary>
        private void AttachToEvent(Event ownerEvent)
        {
            if (this.owningEvent != ownerEvent)
            {
                PriroraAssert.Assert(this.owningEvent == null, "UserKeyEventSource attaching to new event, but already attached to a different event");

                this.owningEvent = ownerEvent;

                if (this.assignerFunction != null)
                {
                    if (this.owningEvent != null)
                    {
                        this.owningEvent.NameChanged += this.OnEventNameChanged;
                        // Called once directly so the legend shows the current name at once, not
                        // only after the next rename.
                        this.OnEventNameChanged(this.owningEvent, null);

                        this.assignerFunction.SetInputValidity(InputValidity.Temporary, true);
                        this.assignerFunction.SetOutputValidity(OutputValidity.Temporary, true);

                        this.assignerFunction.Triggered += this.OnTriggered;
                    }
                }
            }
        }

        public override void Build()
        {
            base.Build();

            // Kept across repeated Build calls. Destroy nulls it, so the next Build fetches it
            // again.
            if (this.assignerFunction == null)
            {
                this.assignerFunction = Singleton<EventManager>.Instance.CleanAddinAndClearServer(this.m_eventRoutingId);
            }

            if (this.owningEvent == null)
            {
                Event foundEvent = Singleton<EventManager>.Instance.FindEventByRoutingId(this.m_eventRoutingId);
                if (foundEvent != null)
                {
                    this.AttachToEvent(foundEvent);
                }
            }
        }

        private void OnEventNameChanged(object sender, EventArgs e)
        {
            if (this.owningEvent != null && this.assignerFunction != null)
            {
                this.assignerFunction.ReplaceLegends(new string[] { this.owningEvent.Name }, true);
            }
        }
        public override void Destroy()
        {
            // Reverses AttachToEvent: validity goes back to permanent, legends are reset and the
            // trigger handler is removed.
            if (this.assignerFunction != null)
            {
                this.assignerFunction.SetOutputValidity(OutputValidity.Permanent, true);
                this.assignerFunction.SetInputValidity(InputValidity.Permanent, true);

                this.assignerFunction.ResetLegends();
                this.assignerFunction.Triggered -= this.OnTriggered;

                this.assignerFunction = null;
            }


            if (this.owningEvent != null)
            {
                this.owningEvent.NameChanged -= this.OnEventNameChanged;
                this.owningEvent = null;
            }

            base.Destroy();
        }

        /// <summary>
        /// Press and Release values stop at the first check; only the other switch values reach the
        /// status logic, with AnimationUpdated and Disable counting as on. In Toggle mode only
        /// those two values act, and they flip the status.
        /// </summary>
        private void OnTriggered(object sender, EventArgs e)
        {
            SwitchValueEventArgs switchEvent = e as SwitchValueEventArgs;

            if (switchEvent != null && (switchEvent.SwitchValue != SwitchEventType.Press &&
                   switchEvent.SwitchValue != SwitchEventType.Release))
            {
                bool goOn = switchEvent.SwitchValue == SwitchEventType.AnimationUpdated ||
                        switchEvent.SwitchValue == SwitchEventType.Disable;
                if (this.action != UserKeyAction.Toggle || goOn)
                {
                    // A status that is not a BoolValueEventArgs counts as false.
                    bool newStatus = CurrentStatus is BoolValueEventArgs && ((BoolValueEventArgs)CurrentStatus).BoolValue;
                    if (this.action == UserKeyAction.Toggle)
                    {
                        newStatus = !newStatus;
                    }
                    else
                    {
                        bool keyHeld = false;
                        if (!goOn)
                        {
                            // The threshold converts milliseconds to ticks. With Frequency at
                            // 10,000,000 and PressHoldDuration at 500 it is 5,000,000 ticks, so an
                            // off value arriving 800 ms after the last change counts as held.
                            keyHeld = (Stopwatch.GetTimestamp() - this.lastPressTimestamp) >
                                      (Stopwatch.Frequency * MouseTouchSettings.PressHoldDuration / 1000.0);
                        }
                        // In Momentary mode a held off value leaves the status unchanged. Every
                        // other case sets the status to goOn and restarts the hold measurement.
                        if (goOn || (this.action != UserKeyAction.Momentary || !keyHeld))
                        {
                            newStatus = goOn;
                            this.lastPressTimestamp = Stopwatch.GetTimestamp();
                        }
                    }
                    CurrentStatus = newStatus ? BoolValueEventArgs.True : BoolValueEventArgs.False;
                }
            }
        }

        public override void InvokeTest(bool on)
        {
            // Runs only once the assigner function exists, passing Press for on and Release for
            // off.
            if (this.assignerFunction != null)
            {
                this.OnTriggered(null, on ? SwitchValueEventArgs.Press : SwitchValueEventArgs.Release);
            }
        }

        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
        {
            ControlTreeGroupAttribute mem = memento as ControlTreeGroupAttribute;

            if (mem != null)
            {
                // The owner is attached before the action is taken from the memento, as in the
                // settings-args path.
                this.AttachToEvent(owner);
                this.action = mem.ReducePackage;
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            UserKeyEventSourceSettingsValueEventArgs setup = args as UserKeyEventSourceSettingsValueEventArgs;

            if (setup != null)
            {
                this.AttachToEvent(owner);
                this.action = setup.Action;
            }
        }

        public override EventModuleHostMemento CreateMemento()
        {
            // Captures the routing ids and the action that ConfigureFromMemento reads back through
            // ReducePackage.
            return new ControlTreeGroupAttribute(this.m_eventRoutingId, this.m_parentRoutingId, this.action);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new UserKeyEventSourceSettingsValueEventArgs(this.m_eventRoutingId, this.m_parentRoutingId, this.action);
        }

        /// <summary>
        /// Protobuf-serialised snapshot holding only the key action; member number 1 must stay
        /// fixed so stored data keeps reading back.
        /// </summary>
        [ProtoBuf.ProtoContract]
        public class ControlTreeGroupAttribute : EventSourceHostMemento
        {

            [ProtoBuf.ProtoMember(1)]
            private readonly UserKeyAction action;

            public ControlTreeGroupAttribute()
                : base()
            {
            }

            public ControlTreeGroupAttribute(int eventRoutingId, int parentRoutingId, UserKeyAction action)
                : base(eventRoutingId, parentRoutingId)
            {
                this.action = action;
            }

            public UserKeyAction ReducePackage => this.action;
        }
    }
}
