/*
 * Turns a fader's gain and mute into a boolean event status. Build binds assigner controls, one
 * gain and one mute control per in-use regular, and hooks each path's in-use change so the
 * bindings are rebuilt when a path goes away; Destroy undoes both. Display changes from those
 * controls update the stored gain and mute state, and each one recomputes the status through
 * UpdateStatus. Settings arrive from a memento or from event args, both passing through
 * ConfigureSource, and leave again through CreateMemento and CollateEventArgs; the nested memento
 * class carries them in protobuf form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NetworkTypes;
using NetworkTypes.Events;
using ProtoBuf;
using AssignerLib;
using EventManagement.Hosts.AudioServerInterfaces;
using PRIRORA.Severity;

namespace EventManagement
{
    /// <summary>
    /// Handles individual Fader sources
    /// </summary>
    internal class ProjectTokenEditorSerializer : EventSourceHost
    {

        #region Constants

        /// <summary>
        /// Prefixes for control ids; Build appends the regular, so regular 5 gives
        /// "FaderEventSourceHost_Gain5" and "FaderEventSourceHost_Mute5".
        /// </summary>
        private const string lastCaption = "FaderEventSourceHost_Gain";
        private const string currentLock = "FaderEventSourceHost_Mute";

        #endregion

        #region Fields

        protected AssignerRegularity m_regularity;
        protected int m_regular;
        /// <summary>
        /// When true, Build binds every regular of the regularity instead of only m_regular.
        /// </summary>
        protected bool m_ignoreRegular;
        protected int m_faderIndex;
        protected bool m_ignoreMute;
        private double m_triggerGainValue;
        private bool m_triggerGainAbove;
        private bool m_muteOn;
        protected List<EventAssignerControl> m_gainControls = new List<EventAssignerControl>();
        protected List<EventAssignerControl> m_muteControls = new List<EventAssignerControl>();
        /// <summary>
        /// Paths that Build subscribed to, kept so Destroy can unsubscribe exactly those.
        /// </summary>
        private readonly List<IEventManagerAccessiblePath> m_hookedPaths = new List<IEventManagerAccessiblePath>();
        /// <summary>
        /// Holds a low starting gain until the first display value arrives: with a trigger of -20
        /// in above mode the status starts false, because -10000 &gt;= -20 fails.
        /// </summary>
        private double m_currentGainValue = -10000d;

        #endregion

        #region Constructors

        public ProjectTokenEditorSerializer(int eventRoutingId, int parentRoutingId, SeverityTraceSource traceSource)
            : base(eventRoutingId, parentRoutingId, traceSource)
        {

        }

        public ProjectTokenEditorSerializer(int eventRoutingId, int parentRoutingId, SeverityTraceSource traceSource,
            double triggerGainValue, bool triggerGainAbove)
            : this(eventRoutingId, parentRoutingId, traceSource)
        {
            m_triggerGainValue = triggerGainValue;
            m_triggerGainAbove = triggerGainAbove;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the tracable type name.
        /// </summary>
        /// <value>The tracable type name.</value>
        protected override string DebugTracableTypeName
        {
            get { return "FaderEventSourceHost"; }
        }

        /// <summary>
        /// The regularity of the source
        /// </summary>
        public AssignerRegularity ListProcess
        {
            get { return m_regularity; }
        }

        /// <summary>
        /// The regular of the source
        /// </summary>
        public int DeleteForm
        {
            get { return m_regular; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Looks up the path and tells whether it is in use.
        /// </summary>
        /// <param name="regularity">The regularity.</param>
        /// <param name="regular">The regular.</param>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        private bool IsPathInUse(AssignerRegularity regularity, int regular, out IEventManagerAccessiblePath path)
        {
            // Checks the stored regularity, not the argument: while it is Any no lookup happens,
            // path comes out null and the result is false.
            if (m_regularity == AssignerRegularity.Any)
            {
                path = null;
            }
            else
            {

                path = EventManager.Instance.PathAccessor.GetPath(regularity, regular);
                if (path == null)
                {
                    TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to find Path for {0} {1}", regularity, regular);
                }
            }
            // A path that cannot be found is traced as an error and also yields false.
            return path?.InUse ?? false;
        }

        /// <summary>
        /// Handles a change of the path's in-use state.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void OnPathInUseChanged(object sender, EventArgs e)
        {
            var path = sender as IEventManagerAccessiblePath;
            // Only a path that now reports not in use, or can no longer be found, leads to a
            // rebuild; a path becoming in use is ignored here.
            if (path != null && !IsPathInUse(path.RegularAndRegularity.Regularity, path.RegularAndRegularity.Regular, out _))
            {
                // Path was removed, need to redo event mapping...
                Build();
                // Asks the event manager to refresh the selected module for this host's routing
                // ids once the rebuild is done.
                EventManager.Instance.RequestUpdateSelectedModule(m_eventRoutingId, m_parentRoutingId);
            }
        }

        /// <summary>
        /// Builds this instance.
        /// </summary>
        public override void Build()
        {
            // Destroy runs first so controls and path subscriptions from an earlier build are
            // released before new ones are added; without it, each rebuild would stack another set
            // of handlers.
            Destroy();

            base.Build();

            // We have three cases here:
            // 1. Path requested is really a Group but we only found one Path (presumably - we are actually routing the only member)
            // 2. We specifid a particular member
            // 3. They specified "Any" as the Regular
            IEnumerable<int> regulars;

            if (!m_ignoreRegular)
            {
                regulars = new[] { m_regular };
            }
            else
            {
                // With the regular ignored, every regular of the regularity is tried, and each
                // in-use one gets its own gain and mute pair.
                regulars = m_regularity.AllRegulars();
            }

            foreach (int regular in regulars)
            {

                IEventManagerAccessiblePath path;
                // A regular is bound only if its path is in use, the regularity is not Any and the
                // regular is not below the regularity's minimum.
                if (IsPathInUse(m_regularity, regular, out path) && m_regularity != AssignerRegularity.Any && regular >= m_regularity.Min())
                {
                    // Fader index 0 gives the function name "FaderGain", index 1 gives
                    // "FaderGain2" and index 2 gives "FaderGain3".
                    FunctionId functionId = new FunctionId("FaderGain" + (m_faderIndex == 0 ? "" : (m_faderIndex + 1).ToString()), m_regularity, regular, 0);
                    EventAssignerControl assignment = new EventAssignerControl(new ControlId(lastCaption + regular, AssignerRegularity.RealFader, m_eventRoutingId, m_parentRoutingId));
                    // Gain controls listen to prepare, to clamp the trigger, and to display, to
                    // track the value; the mute controls below only need display.
                    assignment.PrepareChanged += OnGainPrepareChanged;
                    assignment.DisplayChanged += OnGainDisplayChanged;
                    // Attach all of the assignments to our AssignerControls

                    Assigner.TheAssigner.AssignById(assignment, functionId, AssignerFunctionLocation.Event);
                    m_gainControls.Add(assignment);

                    FunctionId functionId1 = new FunctionId("FaderMute" + (m_faderIndex == 0 ? "" : (m_faderIndex + 1).ToString()), m_regularity, regular, 0);
                    EventAssignerControl assignment1 = new EventAssignerControl(new ControlId(currentLock + regular, AssignerRegularity.RealFader, m_eventRoutingId, m_parentRoutingId));
                    assignment1.DisplayChanged += OnMuteDisplayChanged;
                    // Attach all of the assignments to our AssignerControls

                    Assigner.TheAssigner.AssignById(assignment1, functionId1, AssignerFunctionLocation.Event);
                    m_muteControls.Add(assignment1);

                    // Subscribing per bound path lets a later loss of that path reach
                    // OnPathInUseChanged and start a rebuild.
                    path.InUseChanged += OnPathInUseChanged;
                    m_hookedPaths.Add(path);




                }
            }
            // When nothing could be bound, the host falls back to Any with regular 0;
            // CreateMemento then stores that, and later IsPathInUse checks return false.
            if (m_gainControls.Count == 0 && m_muteControls.Count == 0)
            {
                m_regularity = AssignerRegularity.Any;
                m_regular = 0;
            }
        }

        /// <summary>
        /// Destroys this instance.
        /// </summary>
        public override void Destroy()
        {
            // Unhooks the path for the stored regular and every path Build subscribed to, one
            // per routed regular.
            IEventManagerAccessiblePath path = EventManager.Instance.PathAccessor.GetPath(m_regularity, m_regular);
            if (path != null)
            {
                path.InUseChanged -= OnPathInUseChanged;
            }
            foreach (IEventManagerAccessiblePath hookedPath in m_hookedPaths)
            {
                hookedPath.InUseChanged -= OnPathInUseChanged;
            }
            m_hookedPaths.Clear();

            // Handlers are removed before each control is prepared for destruction, and the lists
            // are cleared so the next Build starts empty.
            foreach (EventAssignerControl control in m_gainControls)
            {
                control.DisplayChanged -= OnGainDisplayChanged;
                control.PrepareChanged -= OnGainPrepareChanged;
                control.PrepareForDestroy();
            }
            m_gainControls.Clear();

            foreach (EventAssignerControl control in m_muteControls)
            {

                control.DisplayChanged -= OnMuteDisplayChanged;
                control.PrepareForDestroy();
            }
            m_muteControls.Clear();

            base.Destroy();
        }

        /// <summary>
        /// Clamps the trigger value to the travel of the gain control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void OnGainPrepareChanged(object sender, PrepareEventArgs e)
        {
            var prepareArgs = e as RealPrepareEventArgs;
            if (prepareArgs != null)
            {
                // Clamps the trigger into the control's travel range: with TravelMin -100,
                // TravelMax 10 and a trigger of 15, the trigger becomes 10. Other prepare args
                // leave it untouched.
                m_triggerGainValue = Math.Min(prepareArgs.TravelMax, Math.Max(prepareArgs.TravelMin, m_triggerGainValue));
            }
        }

        /// <summary>
        /// Takes over the displayed gain value.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void OnGainDisplayChanged(object sender, ValueEventArgs e)
        {
            var displayArgs = e as DisplayRealValueEventArgs;
            if (displayArgs != null)
            {
                m_currentGainValue = displayArgs.EffectiveValue;
            }
            // Status is recomputed even when the args are not a real display value, using the last
            // stored gain.
            UpdateStatus();
        }

        /// <summary>
        /// Takes over the displayed mute state.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="NetworkTypes.ValueEventArgs"/> instance containing the event data.</param>
        private void OnMuteDisplayChanged(object sender, ValueEventArgs e)
        {
            var switchArgs = e as SwitchValueEventArgs;

            var ledArgs = e as LedValueEventArgs;

            bool muteOn = false;
            // Switch args are checked first, and On or Hold counts as muted; LED args count only
            // when On, and any other args clear the mute.
            if (switchArgs != null)
            {
                if (switchArgs.SwitchValue == SwitchEventType.On || switchArgs.SwitchValue == SwitchEventType.Hold)
                {
                    muteOn = true;
                }
            }
            else if (ledArgs != null && ledArgs.LedStatus == LedStatus.On)
            {
                muteOn = true;
            }

            m_muteOn = muteOn;

            UpdateStatus();
        }

        /// <summary>
        /// Updates the current status.
        /// </summary>
        private void UpdateStatus()
        {
            bool status = false;

            // A mute that is on forces false unless mute is ignored; otherwise the gain is
            // compared with the trigger.
            if (m_ignoreMute || !m_muteOn)
            {
                // Above mode includes the trigger value and below mode excludes it: with a trigger
                // of -10 and a gain of exactly -10, above gives true and below gives false.
                status = m_triggerGainAbove ? 
                    (m_currentGainValue >= m_triggerGainValue) : (m_currentGainValue < m_triggerGainValue);
            }

            SetCurrentStatus(status ? BoolValueEventArgs.True : BoolValueEventArgs.False);
        }

        /// <summary>
        /// Sets the source and the trigger.
        /// </summary>
        /// <param name="sourceType">Type of the source.</param>
        /// <param name="source">The source.</param>
        /// <param name="perfectValue">The trigger value.</param>
        /// <param name="invert">if set to <c>true</c> triggers at or above the value.</param>
        protected void ConfigureSource(AssignerRegularity sourceType, int source, double perfectValue, bool invert)
        {
            // The trigger settings are stored on every call, but the status is not recomputed
            // here; it changes on the next gain or mute display event.
            m_triggerGainValue = perfectValue;
            m_triggerGainAbove = invert;

            // Build runs only when the regularity or regular changes, so changing only the
            // trigger, or only fields the callers set beforehand such as the fader index, keeps
            // the existing bindings.
            if (m_regularity != sourceType
                || m_regular != source)
            {
                // Fields are assigned before Build because Build reads them to choose regulars and
                // function ids.
                m_regular = source;
                m_regularity = sourceType;
                Build();
            }
        }

        /// <summary>
        /// Configures from memento.
        /// </summary>
        /// <param name="memento">The memento.</param>
        public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner)
        {
            base.ConfigureFromMemento(memento, owner);
            // A memento of any other type configures only the base.
            var faderMemento = memento as PartitionServiceEditorSerializer;
            if (faderMemento != null)
            {
                // The memento's getters map back to fields here: ConnectMethod is the fader index,
                // CopyClient the ignore-mute flag and GenerateActivity the ignore-regular flag.
                m_faderIndex = faderMemento.ConnectMethod;
                m_ignoreMute = faderMemento.CopyClient;
                m_ignoreRegular = faderMemento.GenerateActivity;
                // The flags are set before ConfigureSource, so any rebuild it starts already uses
                // the new fader index and ignore flags.
                ConfigureSource(faderMemento.ViewStore, faderMemento.CopyDevice, faderMemento.ReduceCondition, faderMemento.CopyComponent);
            }
        }

        /// <summary>
        /// Configures from event args.
        /// </summary>
        /// <param name="args">The args.</param>
        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            base.ConfigureFromEventArgs(args, owner);
            var eventSourceSettingsValueEventArgs = args as FaderEventSourceSettingsValueEventArgs;
            if (eventSourceSettingsValueEventArgs != null)
            {
                m_faderIndex = eventSourceSettingsValueEventArgs.FaderIndex;
                m_ignoreMute = eventSourceSettingsValueEventArgs.IgnoreMute;
                m_ignoreRegular = eventSourceSettingsValueEventArgs.IgnoreRegular;
                // Same order as in ConfigureFromMemento: flags first, then source and trigger.
                ConfigureSource(eventSourceSettingsValueEventArgs.Regularity, eventSourceSettingsValueEventArgs.Regular, eventSourceSettingsValueEventArgs.TriggerGainValue, eventSourceSettingsValueEventArgs.TriggerGainAbove);
            }
        }

        /// <summary>
        /// Creates the memento.
        /// </summary>
        public override EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            // Argument order matches the memento constructor; SourceStatusIsIgnored goes on to the
            // base memento.
            var memento = new PartitionServiceEditorSerializer(m_eventRoutingId,
                m_parentRoutingId, m_regularity, m_regular, m_ignoreRegular,
                m_faderIndex, m_ignoreMute, m_triggerGainValue, m_triggerGainAbove, SourceStatusIsIgnored);
            return memento;
        }

        /// <summary>
        /// Collates the <see cref="EventModuleSettingsValueEventArgs"/> object
        /// </summary>
        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            // Unlike the memento, these args also carry IsEnabled and the current status.
            FaderEventSourceSettingsValueEventArgs eventSourceSettingsEventArgs = new FaderEventSourceSettingsValueEventArgs(m_eventRoutingId,
                m_parentRoutingId, IsEnabled, CurrentStatusBool,
                m_regularity, m_regular, m_ignoreRegular, m_faderIndex, m_ignoreMute,
                m_triggerGainValue, m_triggerGainAbove, SourceStatusIsIgnored);
            return eventSourceSettingsEventArgs;
        }

        #endregion

        #region Memento serializer

        /// <summary>
        /// Protobuf-serialized settings; the ProtoMember numbers identify the fields in stored
        /// data, so renumbering them would stop earlier data from reading back into the same
        /// fields.
        /// </summary>
        [ProtoContract]
        public class PartitionServiceEditorSerializer : EventSourceHostMemento
        {

            [ProtoMember(1)] private readonly AssignerRegularity m_regularity;
            [ProtoMember(2)] private readonly int m_regular;
            [ProtoMember(3)] private readonly bool m_ignoreRegular;    
            [ProtoMember(4)] private readonly int m_faderIndex;
            [ProtoMember(5)] private readonly bool m_ignoreMute;
            [ProtoMember(6)] private readonly double m_triggerGainValue;
            [ProtoMember(7)] private readonly bool m_triggerGainAbove;

            /// <summary>
            /// Parameterless constructor used by protobuf-net when reading data back.
            /// </summary>
            public PartitionServiceEditorSerializer()
            {

            }

            public PartitionServiceEditorSerializer(int eventRoutingId, int parentRoutingId, AssignerRegularity regularity, int regular, bool ignoreRegular,
                int faderIndex, bool ignoreMute, double triggerGainValue, bool triggerGainAbove, bool sourceStatusIsIgnored)
                : base(eventRoutingId, parentRoutingId, sourceStatusIsIgnored, false, false)
            {
                m_regularity = regularity;
                m_regular = regular;
                m_ignoreRegular = ignoreRegular;
                m_faderIndex = faderIndex;
                m_ignoreMute = ignoreMute;
                m_triggerGainValue = triggerGainValue;
                m_triggerGainAbove = triggerGainAbove;
            }

            public AssignerRegularity ViewStore
            {
                get { return m_regularity; }
            }

            public int CopyDevice
            {
                get { return m_regular; }
            }

            public bool GenerateActivity
            {
                get { return m_ignoreRegular; }
            }

            public int ConnectMethod
            {
                get { return m_faderIndex; }
            }

            public bool CopyClient
            {
                get { return m_ignoreMute; }
            }

            public double ReduceCondition
            {
                get { return m_triggerGainValue; }
            }

            public bool CopyComponent
            {
                get { return m_triggerGainAbove; }
            }
        }

        #endregion
    }
}
