/*
 * Connects an event to a virtual IO that the EventManager deploys for this source's routing id,
 * and turns the IO's switch signals into a boolean CurrentStatus. AttachToEvent records the owning
 * event and, once the IO exists, subscribes to name changes and triggers. Build deploys the IO
 * once and then replays any attachment made before it existed, or else looks the event up by
 * routing id. OnTriggered applies the configured UserKeyAction. Destroy undoes the IO setup and
 * subscriptions. The action is carried through the memento and the settings event args.
 */
namespace EventManagement
{
    using System;
    using System.Diagnostics;
    using PRIRORA.ConsoleIO;
    using PRIRORA.EventManagement;
    using PRIRORA.Severity;
    using ProtoBuf;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.Events;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// We can connect an external event to the User Key virtual IO via this file.
    /// </summary>
    internal class EditorDictionaryDatabaseEditor : PRIRORA.EventManagement.EventSourceHost
    {
        #region Constructor
        /// <summary>
        /// The action starts as Toggle until a memento or settings args replace it.
        /// </summary>
        public EditorDictionaryDatabaseEditor(int outputID, int firstLog, SeverityTraceSource timerHandle) : base(outputID, firstLog, timerHandle)
        {
            this.action = UserKeyAction.Toggle; 
        }
        #endregion 
        #region Event
        private void AttachToEvent(Event owner)
        {
            // Re-attaching the same event is a no-op, so a second call cannot add duplicate
            // handlers.
            if (this.owningEvent != owner)
            {
                PriroraAssert.Assert(this.owningEvent == null, "UserKeyEventSource attaching to new event, but already attached to a different event");
                this.owningEvent = owner;
                // Without a deployed IO, only the owner is stored; Build repeats the attachment
                // once the IO exists.
                if ((this.triggerAssigner != null) && (this.owningEvent != null))
                {
                    // Set legend of virtual IO according to event label.
                    this.owningEvent.NameChanged += OnEventNameChanged;
                    // Invoked directly so the legend shows the current name at once, not only
                    // after the next rename.
                    OnEventNameChanged(this.owningEvent, null);
                    this.triggerAssigner.SetInputValidity(InputValidity.Ambivalent, true);
                    this.triggerAssigner.SetOutputValidity(OutputValidity.Ambivalent, true);
                    this.triggerAssigner.Triggered += OnTriggered;
                }             
            }
        }
        public override void Build()
        {
            base.Build();
            
            // The IO is deployed only once per lifetime; Destroy clears it so a later Build
            // deploys a fresh one.
            if (this.triggerAssigner == null)
            {
                // Stash the virtual IO
                this.triggerAssigner = Singleton<EventManager>.Instance.DeployConnection(this.m_eventRoutingId); 
                if (this.owningEvent != null)
                {
                    var configuredEvent = this.owningEvent;
                    // Cleared first because AttachToEvent ignores an owner equal to the stored
                    // one, which would skip the subscriptions.
                    this.owningEvent = null;
                    AttachToEvent(configuredEvent);
                }
                
            }

            // Covers sources built before configuration supplied an owner.
            if (this.owningEvent == null)
            {
                var findEvent = Singleton<EventManager>.Instance.FindEventByRoutingId(this.m_eventRoutingId); 
                if (findEvent != null)
                {
                    AttachToEvent(findEvent);
                }
            }
        }

        private void OnEventNameChanged(object sender, EventArgs e)
        {
            if (this.owningEvent != null && this.triggerAssigner != null)
            {
                this.triggerAssigner.ReplaceLegends(new string[] { this.owningEvent.Name }, true);
            }
        }

        public override void Destroy()
        {
            // Step 1: If triggerAssigner exists, release it.
            if (this.triggerAssigner != null)
            {

                // Validity goes back to TriggerInput, reversing the Ambivalent setting made in
                // AttachToEvent.
                this.triggerAssigner.SetOutputValidity(OutputValidity.TriggerInput, true);
                this.triggerAssigner.SetInputValidity(InputValidity.TriggerInput, true);
                this.triggerAssigner.ResetLegends(); 
                this.triggerAssigner.Triggered -= OnTriggered;  
                this.triggerAssigner = null; 
            }
            // Step 2: If we're connected to the event, disconnect.
            if (this.owningEvent != null)
            {
                this.owningEvent.NameChanged -= OnEventNameChanged; 
                // Clearing the owner keeps the assertion in AttachToEvent satisfied when the
                // source is configured again.
                this.owningEvent = null; 
            }
            base.Destroy();
        }
        /// <summary>
        /// Respond to the trigger of the virtual IO.
        /// </summary>
        private void OnTriggered(object sender, EventArgs e)
        {
            
            // We are responding to an triggered event.
            if (e is SwitchValueEventArgs sArgs)
            {
                // Neutral switch values are ignored and leave the status unchanged.
                switch (sArgs.SwitchValue)
                {
                    case SwitchEventType.NeutralSampleless:
                    case SwitchEventType.NeutralMultipleSample:
                        break;
                    default:
                        {
                            var pressOrHold = sArgs.SwitchValue == SwitchEventType.Press || sArgs.SwitchValue == SwitchEventType.Hold; 
                            // Toggle reacts only to Press or Hold, so a release never flips it;
                            // every other action handles releases as well.
                            if (this.action != UserKeyAction.Toggle || pressOrHold)
                            {
                                // The current status counts as on only when it is
                                // BoolValueEventArgs holding true; a null or other value reads as
                                // off.
                                var CurrentStatus = this.CurrentStatus is BoolValueEventArgs && ((BoolValueEventArgs)this.CurrentStatus).BoolValue;
                                if (this.action == UserKeyAction.Toggle)
                                {
                                    CurrentStatus = !CurrentStatus;

                                }
                                else
                                {
                                    bool pressHoldOverRide = false;
                                    if (!pressOrHold)
                                    {
                                        // Elapsed Stopwatch ticks since the last applied press are
                                        // compared with PressHoldDuration converted from
                                        // milliseconds to ticks; with a frequency of 10,000,000
                                        // and a duration of 500, a release more than 5,000,000
                                        // ticks later counts as long.
                                        pressHoldOverRide = (Stopwatch.GetTimestamp() - this.pressTimestamp) > (Stopwatch.Frequency * MouseTouchSettings.PressHoldDuration / 1000.0);
                                    }
                                    
                                    // For the Hold action a long press latches: the later release
                                    // is skipped and the status stays on. Otherwise a press sets
                                    // it on and a release sets it off, restarting the timing.
                                    if (pressOrHold || !(this.action == UserKeyAction.Hold && pressHoldOverRide))
                                    {
                                        CurrentStatus = pressOrHold;
                                        this.pressTimestamp = Stopwatch.GetTimestamp();
                                    }
                                }

                                this.CurrentStatus = CurrentStatus ? BoolValueEventArgs.True : BoolValueEventArgs.False;
                            }
                            break; 
                        }
                }
            }
        }
        #endregion 

        #region TestMethods
        /// <summary>
        /// Test input goes through the normal trigger path, so the configured action applies
        /// exactly as for real presses.
        /// </summary>
        public override void InvokeTest(bool on)
        {
            if(this.triggerAssigner != null)
            { 
                this.OnTriggered(null, on ? SwitchValueEventArgs.Press : SwitchValueEventArgs.Release);
            }
        }
        #endregion
        #region IEventSource

        #region IEventSource
        public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner)
        {
            // Mementos of any other type are ignored.
            if (memento is ResourceContextDatabaseEditor mid)
            {
                // Attaching happens before the action is stored; if the IO is not yet deployed,
                // the owner is only recorded for Build.
                this.AttachToEvent(owner);
                this.action = mid.ConnectProject; 
            }
        }
        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            if(args is UserKeyEventSourceSettingsValueEventArgs kess)
            {
                this.AttachToEvent(owner);
                this.action = kess.Action;
            }
        }
        /// <summary>
        /// Fulfill memento contract.
        /// </summary>
        public override EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            // Captures the routing ids and the action, so the action survives a save and restore.
            return new ResourceContextDatabaseEditor(this.m_eventRoutingId, this.m_parentRoutingId, this.action);
        }
        /// <summary>
        /// Fulfill event source contract.
        /// </summary>

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new UserKeyEventSourceSettingsValueEventArgs(this.m_eventRoutingId, this.m_parentRoutingId, this.action);
        }
        #endregion
        #endregion

        #region Memento
        [ProtoContract]
        public class ResourceContextDatabaseEditor : EventSourceHost.EventSourceHostMemento
        {
            /// <summary>
            /// Parameterless constructor for ProtoBuf deserialization.
            /// </summary>
            public ResourceContextDatabaseEditor() : base()
            { }

            public ResourceContextDatabaseEditor(int outputID, int firstLog, UserKeyAction timerHandle) : 
                base(outputID, firstLog)
            {
                this.action = timerHandle; 
            }
            public UserKeyAction ConnectProject
            {
                get { return this.action; }
            }

            /// <summary>
            /// The action is the only field this memento serializes itself, under tag 1.
            /// </summary>
            [ProtoMember(1)]
            private readonly UserKeyAction action;
        }
        #endregion
        #region Private
        /// <summary>
        /// Fed by EventManager.DeployConnection in Build and cleared in Destroy; every IO operation
        /// checks it first.
        /// </summary>
        private EventTriggerAssignerFunction triggerAssigner;  // Is non-null when this source is connect to a trigger group instance
        private UserKeyAction action;
        private Event owningEvent;
        /// <summary>
        /// Stopwatch timestamp of the last press or release applied by a non-toggle action, used to
        /// measure the hold length.
        /// </summary>
        private long pressTimestamp = 0; 


        #endregion
    }
}
