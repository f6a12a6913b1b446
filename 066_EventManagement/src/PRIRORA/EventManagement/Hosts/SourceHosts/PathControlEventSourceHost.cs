/*
 * Hosts an event source driven by path control buttons. Build obtains a trigger assigner function
 * from the EventManager and listens for its switch values. Configure then attaches each path
 * control assignment whose path is in use: it assigns a ControlId to that function and records it
 * in controlIds. Switch values become the source's on/off status according to Action, while the
 * attached event's name and tally state drive the function's legend and LED. Controls are assigned
 * only once the trigger function exists, so Build must come before configuration; mementos and
 * settings args carry the assignments and Action.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ProtoBuf;
using PRIRORA.AssignerLib;
using PRIRORA.EventManagement.Hosts.AudioServerInterfaces;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.EventManagement.Hosts.SourceHosts
{
    public class PathControlEventSourceHost : EventSourceHost
    {
        #region Fields

        private UserKeyAction action;
        /// <summary>
        /// Stopwatch tick count of the last switch value handled by the fallback branch of the
        /// trigger handler; hold detection measures elapsed time from it.
        /// </summary>
        private long lastStateChangeTimestamp;
        /// <summary>
        /// The status saved at that same moment. The hold modes use it to toggle relative to the
        /// state before the press.
        /// </summary>
        private bool lastReleaseStateDown;
        private EventTriggerAssignerFunction eventTriggerAssignerFunction;
        /// <summary>
        /// The first event attached. Later attaches assert that it is the same event, and its
        /// handlers are added and removed once per control.
        /// </summary>
        private Event attachedEvent;
        /// <summary>
        /// One entry per attached assignment, mapping it to the control assigned to the trigger
        /// function. When the map becomes empty, the legends and validity are reset.
        /// </summary>
        private readonly Dictionary<PathControlPathAssignment, ControlId> controlIds;

        #endregion Fields

        /// <summary>
        /// Starts with no assignments and with Latching behaviour until a memento or settings args
        /// say otherwise.
        /// </summary>
        public PathControlEventSourceHost(int eventRoutingId, int sourceRoutingId, SeverityTraceSource traceSource)
            : base(eventRoutingId, sourceRoutingId, traceSource)
        {
            controlIds = new Dictionary<PathControlPathAssignment, ControlId>();
            Action = UserKeyAction.Latching;
        }

        protected override string DebugTracableTypeName => "PathControlEventSourceHost";


        public UserKeyAction Action
        {
            get => action;
            // Only ConfigureFromMemento and ConfigureFromEventArgs change it.
            private set => action = value;
        }




        /// <summary>
        /// Returns a fresh copy of the keys, so Destroy, PathInUseChanged and Configure can detach
        /// entries while they iterate over or index this list.
        /// </summary>
        public List<PathControlPathAssignment> PathControlPathAssignments => new List<PathControlPathAssignment>(controlIds.Keys);

        /// <summary>
        /// Returns true only when the regularity is set, the accessor finds a path and that path is
        /// in use. NotSet yields a null path with no trace, and a missing path is traced as an
        /// error. A path that exists but is not in use still comes back through path, so callers
        /// can unsubscribe from it.
        /// </summary>
        private bool PathForPathControlPathAssignment(AssignerRegularity type, int index, out IEventManagerAccessiblePath path)
        {
            if (type != AssignerRegularity.NotSet)
            {
                path = Singleton<EventManager>.Instance.PathAccessor.GetPath(type, index);
                if (path == null)
                {
                    TraceEvent(TraceEventType.Error, 0, "Failed to find Path for {0} {1}", type, index);
                }
            }
            else
            {
                path = null;
            }
            return path?.InUse ?? false;
        }

        /// <summary>
        /// Any subscribed path can raise this, so every assignment is rechecked. Each one whose
        /// path is no longer in use is detached, and the manager is asked to update the selected
        /// module for this event and source.
        /// </summary>
        private void PathInUseChanged(object sender, EventArgs e)
        {
            foreach (var pathId in PathControlPathAssignments)
            {
                if (!PathForPathControlPathAssignment(pathId.Regularity, pathId.Regular, out IEventManagerAccessiblePath path))
                {
                    DetachPathControlEvent(pathId);
                    Singleton<EventManager>.Instance.RequestUpdateSelectedModule(
                        m_eventRoutingId,
                        m_parentRoutingId);
                }
            }
        }

        /// <summary>
        /// The null check stops repeated Build calls from creating a second trigger function or
        /// subscribing the handler twice.
        /// </summary>
        public override void Build()
        {
            base.Build();
            if (eventTriggerAssignerFunction == null)
            {
                eventTriggerAssignerFunction =
                    Singleton<EventManager>.Instance.EnableAddin(m_eventRoutingId, EventSourceType.PathControl, 0);
                eventTriggerAssignerFunction.Triggered += EventTriggerAssignerFunctionOnTriggered;
            }
        }

        private void AttachPathControlEvent(Event ev, AssignerRegularity type, int index, int controlIndex)
        {
            if (PathForPathControlPathAssignment(type, index, out IEventManagerAccessiblePath path))
            {
                TraceEvent(TraceEventType.Information, 0, string.Format("Attaching to event for '{0}' '{1}' Control Index '{2}'", type, index, controlIndex));

                var pathId = new PathControlPathAssignment
                {
                    Regularity = type,
                    Regular = index,
                    PathControlIndex = controlIndex
                };

                // Subscribe to when its InUse property changes
                path.InUseChanged += PathInUseChanged;

                // The first attach fixes the event, and the assert flags any later attach that
                // passes a different one.
                if (attachedEvent == null) attachedEvent = ev;
                PriroraAssert.Assert(attachedEvent == ev,
                    "PathControlEventSource attaching to new event, but already attached to a different event");

                // Handlers are added on each attach that gets this far. The direct name call sets
                // the legend to the current event name straight away.
                if (eventTriggerAssignerFunction != null && attachedEvent != null)
                {
                    attachedEvent.NameChanged += EventOnNameChanged;
                    EventOnNameChanged(attachedEvent, null);
                    attachedEvent.EventTallyStateChanged += EventOnEventTallyStateChanged;

                    eventTriggerAssignerFunction.SetInputValidity(InputValidity.InputValid, true);
                    eventTriggerAssignerFunction.SetOutputValidity(OutputValidity.OutputValid, true);

                    // Check if there is already a ControlID for the Path Control assignment
                    if (!controlIds.ContainsKey(pathId))
                    {
                        // There is no ControlID for the Path Control assignment so create it
                        var controlId = new ControlId("PathEventFunctionControl", type, index, controlIndex);
                        // The new control is pointed at the trigger function, so its switch values
                        // now reach EventTriggerAssignerFunctionOnTriggered.
                        Assigner.TheAssigner.AssignById(controlId, eventTriggerAssignerFunction.Id);
                        controlIds.Add(pathId, controlId);
                    }
                    else
                    {
                        // There is already a ControlID for the Path Control assignment
                        TraceEvent(TraceEventType.Warning, 0, string.Format("Path control {0} is already assigned", pathId));
                    }
                }
            }
            else
            {
                // An unset regularity is logged as information and any other failure as an error.
                TraceEvent(type == AssignerRegularity.NotSet ? TraceEventType.Information : TraceEventType.Error, 0, string.Format("Not Attaching to event for '{0}' '{1}' Control Index '{2}' as Path not valid.", type, index, controlIndex));
            }
        }

        private void EventOnEventTallyStateChanged(object sender, EventArgs e)
        {
            // Only boolean tally values are handled. The LED shows On for true and Off for false,
            // and when SwitchFollowsEventTally is set the source status copies the tally as well.
            if (e is BoolValueEventArgs b)
            {
                eventTriggerAssignerFunction?.SendToDisplays(b.BoolValue
                    ? LedValueEventArgs.On
                    : LedValueEventArgs.Off);
                if (SwitchFollowsEventTally)
                {
                    SetCurrentStatus(b);
                }
            }
        }

        private void EventOnNameChanged(object sender, EventArgs e)
        {
            if (attachedEvent != null)
            {
                // Replaces the legends with the single current event name.
                eventTriggerAssignerFunction?.ReplaceLegends(new []{attachedEvent.Name}, true);
            }
        }

        private void EventTriggerAssignerFunctionOnTriggered(object sender, EventArgs e)
        {
            // Press and Release values are ignored. Among the rest, On and PrePress count as the
            // button going down and every other value as it going up.
            if (e is SwitchValueEventArgs switchValueEventArgs
                && switchValueEventArgs.SwitchValue != SwitchEventType.Press
                && switchValueEventArgs.SwitchValue != SwitchEventType.Release)
            {
                bool dis = switchValueEventArgs.SwitchValue == SwitchEventType.On
                           || switchValueEventArgs.SwitchValue == SwitchEventType.PrePress;
                // Hold is true for an up value only when more than PressHoldDuration milliseconds
                // have passed since lastStateChangeTimestamp. For example, with a Frequency of
                // 10,000,000 ticks per second and a duration of 500, the threshold is 5,000,000
                // ticks.
                bool hold = !dis && Stopwatch.GetTimestamp() - lastStateChangeTimestamp > Stopwatch.Frequency * MouseTouchSettings.PressHoldDuration / 1000.0; //hold action

                // Starts from the current status, treated as false when that status is not a
                // boolean.
                bool allowSet = false;
                if (CurrentStatus is BoolValueEventArgs b)
                    allowSet = b.BoolValue;
                // Latching toggles on each down value, leaves the status unchanged on up, and
                // never updates the timestamp.
                if (Action == UserKeyAction.Latching)
                {
                    if (dis)
                    {
                        allowSet = !allowSet;
                    }
                }
                else if (Action == UserKeyAction.MomentaryOnHold
                         && !dis && !hold)
                {
                    // MomentaryOnHold short tap: the status becomes the opposite of its state
                    // before the press. From off, a press sets on and a quick release keeps it on;
                    // a second press and quick release turns it off.
                    allowSet = !lastReleaseStateDown;
                }
                else if (Action == UserKeyAction.LatchOnHold
                         && !dis && hold)
                {
                    // LatchOnHold held release: the status becomes the opposite of its pre-press
                    // state, so a long press from off stays on. A quick release falls through to
                    // the branch below and turns it off.
                    allowSet = !lastReleaseStateDown;
                }
                else
                {
                    // Every down value, every value for an Action not matched above, and each up
                    // in the hold modes not handled above lands here. The pre-change status is
                    // saved, the status follows the button (on while down, off when up) and the
                    // timer restarts, so MomentaryOnHold turns off on a held release.
                    lastReleaseStateDown = allowSet;
                    allowSet = dis;
                    lastStateChangeTimestamp = Stopwatch.GetTimestamp();
                }

                SetCurrentStatus(allowSet ? BoolValueEventArgs.True : BoolValueEventArgs.False);
            }
        }

        public override void Destroy()
        {
            // Iterates over a snapshot because each detach removes its entry. Detaching runs
            // before the trigger function is dropped, so the controls are reassigned and the
            // legends reset first.
            foreach (var pathControlId in PathControlPathAssignments)
            {
                DetachPathControlEvent(pathControlId);
            }
            if (eventTriggerAssignerFunction != null)
            {
                eventTriggerAssignerFunction.Triggered -= EventTriggerAssignerFunctionOnTriggered;
                eventTriggerAssignerFunction = null;
            }
            attachedEvent = null;
            // The base is destroyed last, after this host has released its controls and handlers.
            base.Destroy();
        }

        private void DetachPathControlEvent(PathControlPathAssignment assignment)
        {
            // Try to get the path
            PathForPathControlPathAssignment(assignment.Regularity, assignment.Regular, out var path);

            // Unsubscribe from path InUse changes
            if (path != null)
                path.InUseChanged -= PathInUseChanged;

            // Try to remove the control ID
            if (controlIds.TryGetValue(assignment, out var controlId))
            {
                // The control is pointed at the assigner's NoFunction entry instead of being left
                // on the trigger function.
                Assigner.TheAssigner.AssignById(controlId, Assigner.TheAssigner.NoFunction.Id);
                controlIds.Remove(assignment);

                // Unsubscribe from event changes
                if (attachedEvent != null)
                {
                    // One pair of event handlers is removed for each removed control, matching the
                    // pair added by each attach that reached the control check.
                    attachedEvent.NameChanged -= EventOnNameChanged;
                    attachedEvent.EventTallyStateChanged -= EventOnEventTallyStateChanged;
                }
            }
            else
            {
                // Nothing was attached for this assignment. Configure reaches this routinely,
                // because it detaches an assignment just before attaching it, so only a verbose
                // trace is written.
                TraceEvent(TraceEventType.Verbose, 0, string.Format("Failed to detach assigned path control {0} from event {1}", assignment, attachedEvent != null ? attachedEvent.Name : "Null"));
            }

            // This resets the validity and legends once no other controls are still attached.
            if (eventTriggerAssignerFunction != null && controlIds.Count == 0)
            {
                eventTriggerAssignerFunction.SetOutputValidity(OutputValidity.OutputValid, true);
                eventTriggerAssignerFunction.SetInputValidity(InputValidity.InputValid, true);
                eventTriggerAssignerFunction.ResetLegends();
            }
        }

        /// <summary>
        /// Handles the assignments in order and skips any already attached, with a warning. A
        /// NotSet assignment detaches the first current assignment and then fails to attach, so it
        /// clears one existing control. Any other assignment is detached, then attached if its path
        /// is in use.
        /// </summary>
        public void Configure(List<PathControlPathAssignment> pathAssignments, Event owner)
        {
            foreach (var pathControlPathAssignment in pathAssignments)
            {
                if (controlIds.ContainsKey(pathControlPathAssignment))
                {
                    TraceEvent(TraceEventType.Warning, 0, $"Path event is already assigned to a control for path {pathControlPathAssignment}");
                    continue;
                }

                if (pathControlPathAssignment.Regularity == AssignerRegularity.NotSet && (PathControlPathAssignments.Count > 0))
                {
                    DetachPathControlEvent(PathControlPathAssignments[0]);
                }
                else
                {
                    DetachPathControlEvent(pathControlPathAssignment);
                }
                AttachPathControlEvent(owner, pathControlPathAssignment.Regularity, pathControlPathAssignment.Regular, pathControlPathAssignment.PathControlIndex);
            }
        }

        #region EventSource configuration overrides
        public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner, bool isFromFileImport)
        {
            base.ConfigureFromMemento(memento, owner, isFromFileImport);

            // Other memento types configure only the base, leaving Action and the assignments
            // unchanged.
            if (memento is PathControlEventSourceHostMemento m)
            {
                Action = m.Action;
                Configure(m.PathControlAssignments, owner);
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            base.ConfigureFromEventArgs(args, owner);

            if (args is PathControlEventSourceSettingsValueEventArgs vea)
            {
                Action = vea.Action;
                Configure(vea.PathControlAssignments, owner);
            }
        }

        public override EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            // PathControlPathAssignments is already a copy, so the memento does not change when
            // this host later attaches or detaches.
            return new PathControlEventSourceHostMemento(
                m_eventRoutingId, m_parentRoutingId,
                PathControlPathAssignments,
                Action, SourceStatusIsIgnored,
                SwitchFollowsEventTally);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {

            return new PathControlEventSourceSettingsValueEventArgs(
                m_eventRoutingId, m_parentRoutingId,
                IsEnabled,
                CurrentStatusBool, PathControlPathAssignments,
                Action,
                SourceStatusIsIgnored,
                SwitchFollowsEventTally);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
        {
            // The duplicate gets no path control assignments and the Latching default, but keeps
            // the enabled, status, ignore and tally-follow values.
            return new PathControlEventSourceSettingsValueEventArgs(
                m_eventRoutingId, m_parentRoutingId,
                IsEnabled,
                CurrentStatusBool, new List<PathControlPathAssignment>(),
                UserKeyAction.Latching,
                SourceStatusIsIgnored,
                SwitchFollowsEventTally);
        }
        #endregion

        public override void InvokeTest(bool on)
        {
            if (eventTriggerAssignerFunction != null)
            {
                // Runs only once Build has created the trigger function; on maps to a Press value
                // and off to a Release value.
                EventTriggerAssignerFunctionOnTriggered(null, on ? SwitchValueEventArgs.Press : SwitchValueEventArgs.Release);
            }
        }

        /// <summary>
        /// Serialized with protobuf-net, using tags 1 and 2 for the two fields. The base is always
        /// told that the source is not an event tally.
        /// </summary>
        [ProtoContract]
        public class PathControlEventSourceHostMemento : EventSourceHostMemento
        {
            #region Fields

            [ProtoMember(1)] private readonly List<PathControlPathAssignment> pathAssignments;
            [ProtoMember(2)] private readonly UserKeyAction action;

            #endregion

            public PathControlEventSourceHostMemento()
            {
                // Starts with an empty list, so a memento created this way returns a list, not
                // null, from PathControlAssignments.
                pathAssignments = new List<PathControlPathAssignment>();
            }

            public PathControlEventSourceHostMemento(int eventRoutingId,
                int moduleRoutingId,
                List<PathControlPathAssignment> pathAssignments,
                UserKeyAction action,
                bool sourceStatusIsIgnored,
                bool switchFollowsEventTally)
                : base(eventRoutingId, moduleRoutingId, sourceStatusIsIgnored, sourceIsEventTally: false, switchFollowsEventTally: switchFollowsEventTally)
            {
                this.pathAssignments = pathAssignments;
                this.action = action;
            }

            public List<PathControlPathAssignment> PathControlAssignments => pathAssignments;
            public UserKeyAction Action => action;
        }
    }
}
