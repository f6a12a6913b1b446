using System.Diagnostics;
using ProtoBuf;

using PRIRORA.EventManagement;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.EventManagement.Display;

namespace EventManagement
{
    /// <summary>
    /// IEventSourceHost implementation for the user key event source. Inherits from EventSourceHost and wraps an
    /// event trigger assigner function.
    /// </summary>
    internal class ControlEditorDriveConverter : EventSourceHost
    {
        #region Switch input implementation
        private UserKeyAction action;     // what action causes this trigger to output true?
        private EventTriggerAssignerFunction assignerFunction = null;
        #endregion Switch input implementation

        #region event query implementation

        private Event eventSource = null;

        #endregion event query implementation

        private long pressTimestamp = 0;
        private bool previousState = false;

        public ControlEditorDriveConverter(int eventRoutingId, int parentRoutingId, SeverityTraceSource traceSource)
            : base(eventRoutingId, parentRoutingId, traceSource)
        {
            action = UserKeyAction.Latching;
        }

        /// <summary>
        /// Gets the name of this object as used in a call to AppDebug.IO.Trace.  Should
        /// be overridden by all debug tracable implementations.
        /// </summary>
        protected override string DebugTracableTypeName { get { return "UserKeyEventSourceHost"; } }

        /// <summary>
        /// Add the designated event to this object.  When an event is found by its routingId, it is added
        /// via this method.
        /// </summary>
        /// <param name="newEventSource">The event to add.</param>
        private void AttachEvent(Event newEventSource)
        {
            // Attaching the same event again does nothing. Event handlers are hooked only when an
            // assigner function already exists.
            if (eventSource != newEventSource)
            {
                PriroraAssert.Assert(eventSource == null, "UserKeyEventSource attaching to new event, but already attached to a different event");

                eventSource = newEventSource;

                if (assignerFunction != null && eventSource != null)
                {
                    eventSource.NameChanged += OnEventNameChanged;

                    // This is called once straight away, so the key legend shows the event's
                    // current name before any rename.
                    OnEventNameChanged(eventSource, null);

                    eventSource.EventTallyStateChanged += OnEventTallyStateChanged;

                    // Validity is set before Triggered is subscribed, so the key is marked
                    // connected before presses are handled.
                    assignerFunction.SetInputValidity(InputValidity.InputInvalid, true);
                    assignerFunction.SetOutputValidity(OutputValidity.OutputInvalid, true);

                    assignerFunction.Triggered += OnTriggered;
                }
            }
        }
        /// <summary>
        /// Build members of composite objects.  This implementation enables the user key
        /// assigner function at the EventManager and attaches the event.
        /// </summary>
        public override void Build()
        {
            base.Build();
            // An existing assigner function is kept, so a repeated Build does not enable the
            // add-in a second time.
            if (assignerFunction == null)
            {
                assignerFunction = Singleton<EventManager>.Instance.EnableAddin(
                        m_eventRoutingId,
                        EventSourceType.UserKey, 0);
            }

            // The event is looked up only if none is attached yet. If it is not found, the source
            // stays without an event and no event handlers are hooked.
            if (eventSource == null)
            {
                Event foundEvent = Singleton<EventManager>.Instance.FindEventByRoutingId(m_eventRoutingId);
                if (foundEvent != null)
                {
                    AttachEvent(foundEvent);
                }
            }
        }

        private void OnEventTallyStateChanged(object sender, System.EventArgs args)
        {
            var boolArgs = args as BoolValueEventArgs;

            if (boolArgs != null)
            {
                assignerFunction?.SendToDisplays(boolArgs.BoolValue ? LedValueEventArgs.On : LedValueEventArgs.Off);

                // The event tally always drives the key's display. It sets this source's status
                // only when SwitchFollowsEventTally is set.
                if (SwitchFollowsEventTally == true)
                {
                    SetCurrentStatus(boolArgs);
                }
            }
        }

        private void OnEventNameChanged(object sender, System.EventArgs args)
        {
            if (eventSource != null && assignerFunction != null)
            {
                assignerFunction.ReplaceLegends(new string[] { eventSource.Name }, true);
            }
        }

        /// <summary>
        /// Destroy members of composite objects.  This implementation releases the assigner function and the event.
        /// </summary>
        public override void Destroy()
        {
            if (assignerFunction != null)
            {
                // Outputs and inputs are disabled and the legends reset before unsubscribing and
                // dropping the reference, so the key is left blank for its next user.
                assignerFunction.SetOutputValidity(OutputValidity.OutputInvalid, true);
                assignerFunction.SetInputValidity(InputValidity.InputInvalid, true);
                assignerFunction.ResetLegends();
                assignerFunction.Triggered -= OnTriggered;

                assignerFunction = null;
            }

            if (eventSource != null)
            {
                eventSource.NameChanged -= OnEventNameChanged;
                eventSource.EventTallyStateChanged -= OnEventTallyStateChanged;

                eventSource = null;
            }

            base.Destroy();
        }

        /// <summary>
        /// Handle a press or release of the user key according to the configured action.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnTriggered(object sender, System.EventArgs args)
        {
            var switchArgs = args as SwitchValueEventArgs;
            if (switchArgs == null)
            {
                return;
            }

            // None and Toggle are dropped before any state is read, so they never change the
            // status or the press timestamp.
            if (switchArgs.SwitchValue == SwitchEventType.NotSet ||
                switchArgs.SwitchValue == SwitchEventType.PrePress)
            {
                // ignore these events - only press and release are handled.
                return;
            }

            // a hardware press or a softkey press counts as a press, every other value as a release.
            var isPress = (switchArgs.SwitchValue == SwitchEventType.Press || switchArgs.SwitchValue == SwitchEventType.On);

            // a release is a long hold of the user key switch if press duration is greater than mouse pressHoldDuration
            bool isLongHold = !isPress && System.Diagnostics.Stopwatch.GetTimestamp() - pressTimestamp > Stopwatch.Frequency * MouseTouchSettings.PressHoldDuration / 1000.0;
            
            bool stateValue;

            // If no boolean status has been set yet, it is treated as false.
            if (CurrentStatus is BoolValueEventArgs currentStatus)
            {
                stateValue = currentStatus.BoolValue;
            }
            else
            {
                stateValue = false;
            }

            // Momentary toggles the status on each press and ignores releases. Press, release,
            // press gives true, true, false.
            if (action == UserKeyAction.Latching)
            {
                // toggle on every press
                if (isPress)
                {
                    stateValue = !stateValue;
                }
            }
            else if (action == UserKeyAction.MomentaryOnHold && !isPress && !isLongHold)
            {
                // a short press toggles the state it had before the press
                stateValue = !previousState;
            }
            else if (action == UserKeyAction.LatchOnHold && !isPress && isLongHold)
            {
                // a long hold toggles the state it had before the press
                stateValue = !previousState;
            }
            else
            {
                // follow the key and remember the state before the press
                previousState = stateValue;
                // This branch handles presses for both hold modes and the releases not taken
                // above. It also runs on those releases, so the timestamp and previous state are
                // overwritten there too.
                stateValue = isPress;
                pressTimestamp = System.Diagnostics.Stopwatch.GetTimestamp();
            }

            SetCurrentStatus(stateValue ? BoolValueEventArgs.True : BoolValueEventArgs.False);
        }

        public override void InvokeTest(bool on)
        {
            // Before Build there is no assigner function, so a test does nothing.
            if (assignerFunction == null)
            {
                return;
            }

            OnTriggered(null, on ? SwitchValueEventArgs.Press : SwitchValueEventArgs.Release);
        }

        #region Memento implementation

        /// <summary>
        /// The ProtoMember numbers are the serialized field tags and must stay stable for saved
        /// settings to load.
        /// </summary>
        [ProtoContract]
        public class PageTokenDriveConverter : EventSourceHostMemento
        {
            [ProtoMember(1)]
            private readonly UserKeyAction m_action;

            public PageTokenDriveConverter()
            {
            }

            /// <summary>
            /// The fourth base argument is false, so a user key source is never saved as an event
            /// tally source.
            /// </summary>
            public PageTokenDriveConverter(
                int eventRoutingId,
                int parentRoutingId,
                UserKeyAction action,
                bool sourceStatusIsIgnored,
                bool switchFollowsEventTally) :
                base(
                eventRoutingId,
                parentRoutingId,
                sourceStatusIsIgnored,
                false,
                switchFollowsEventTally)
            {
                m_action = action;
            }

            public UserKeyAction ResolveOptions { get { return m_action; } }
        }

        /// <summary>
        /// Configure this object from a memento
        /// </summary>
        /// <param name="memento">The memento to configure from</param>
        /// <param name="owner">The Event owning this EventSourceHost</param>
        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner, bool isFromFileImport)
        {
            base.ConfigureFromMemento(memento, owner, isFromFileImport); // defined by EventSourceHost
            if (memento is PageTokenDriveConverter userKeyMemento)
            {
                // The owner event is attached before the action is applied. Because of the check
                // in AttachEvent, restoring again with the same owner does nothing extra.
                AttachEvent(owner);
                action = userKeyMemento.ResolveOptions;
            }
        }
        /// <summary>
        /// Replaces values in this EventSourceHost with those in args.
        /// </summary>
        /// <param name="args"></param>
        /// <param name="owner"></param>
        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            base.ConfigureFromEventArgs(args, owner); // defined by EventSourceHost
            if (args is UserKeyEventSourceSettingsValueEventArgs userKeyArgs)
            {
                AttachEvent(owner);
                action = userKeyArgs.Action;
            }
        }

        /// <summary>
        /// Create a memento for this object
        /// </summary>
        /// <returns>The created memento</returns>
        public override EventModuleHostMemento CreateMemento()
        {
            return new PageTokenDriveConverter(
                    m_eventRoutingId,
                    m_parentRoutingId,
                    action,
                    SourceStatusIsIgnored,
                    SwitchFollowsEventTally);
        }

        /// <summary>
        /// Builds a ValueEventArgs from the current status of this object
        /// </summary>
        /// <returns></returns>
        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new UserKeyEventSourceSettingsValueEventArgs(
                    m_eventRoutingId,
                    m_parentRoutingId,
                    IsEnabled,
                    CurrentStatusBool,
                    action,
                    SourceStatusIsIgnored,
                    SwitchFollowsEventTally);
        }

        #endregion Memento implementation
    }
}
