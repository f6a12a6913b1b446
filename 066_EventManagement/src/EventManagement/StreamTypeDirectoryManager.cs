/*
 * An event source host whose status becomes true when a fader's gain crosses a trigger level,
 * optionally suppressed while the fader is muted. Build creates, for each in-use path on the
 * selected regular (or on every regular when ignoreRegular is set), one gain and one mute assigner
 * control bound to that fader's gain and mute functions, and subscribes to the path's
 * InUseChanged. Gain and mute display updates feed UpdateStatus, which sets the current status.
 * Settings arrive from a memento or from settings event args, and ApplySettings rebuilds only when
 * the path or fader settings differ from the last build. Destroy removes every control and
 * subscription, and Build always calls it first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.EventManagement;
using PRIRORA.EventManagement.Hosts.AudioServerInterfaces;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace EventManagement
{
    internal class StreamTypeDirectoryManager : EventSourceHost
    {
        /// <summary>
        /// Both prefixes are joined with the regular index to give each control its own id, e.g.
        /// "FaderEventSourceHost_Gain3".
        /// </summary>
        private const string GainControlIdPrefix = "FaderEventSourceHost_Gain";
        private const string MuteControlIdPrefix = "FaderEventSourceHost_Mute";
        /// <summary>
        /// Internal means no path is selected; Build falls back to it when nothing could be
        /// assigned.
        /// </summary>
        protected AssignerRegularity regularity;
        protected int regular;
        protected bool ignoreRegular;
        /// <summary>
        /// Zero-based: 0 selects the "FaderGain"/"FaderMute" functions, 1 selects
        /// "FaderGain2"/"FaderMute2".
        /// </summary>
        protected int faderIndex;
        protected bool ignoreMute;
        /// <summary>
        /// Threshold and direction used by UpdateStatus; triggerGainAbove true means gain at or
        /// above the value triggers.
        /// </summary>
        private double triggerGainValue;
        private bool triggerGainAbove;
        private bool isMuted;
        protected List<EventAssignerControl> gainControls = new List<EventAssignerControl>();
        protected List<EventAssignerControl> muteControls = new List<EventAssignerControl>();
        private List<IEventManagerAccessiblePath> subscribedPaths = new List<IEventManagerAccessiblePath>();
        /// <summary>
        /// Values in force at the last Build, compared by ApplySettings to decide whether a rebuild
        /// is needed.
        /// </summary>
        private int builtFaderIndex;
        private bool builtIgnoreRegular;
        /// <summary>
        /// Gain assumed until the first gain display update arrives; UpdateStatus compares it like
        /// any other value.
        /// </summary>
        private double currentGain = -10000;

        public StreamTypeDirectoryManager(int eventRoutingId, int parentRoutingId, SeverityTraceSource traceSource)
            : base(eventRoutingId, parentRoutingId, traceSource)
        {
        }

        public StreamTypeDirectoryManager(int eventRoutingId, int parentRoutingId, SeverityTraceSource traceSource, double triggerGainValue,
                                     bool triggerGainAbove)
            : this(eventRoutingId, parentRoutingId, traceSource)
        {
            this.triggerGainValue = triggerGainValue;
            this.triggerGainAbove = triggerGainAbove;
        }

        protected override string DebugTracableTypeName
        {
            get { return "FaderEventSourceHost"; }
        }

        public AssignerRegularity SortPage
        {
            get { return regularity; }
        }

        public int RebuildNetwork
        {
            get { return regular; }
        }

        /// <summary>
        /// Returns false without a lookup when this host's own regularity is Internal, regardless
        /// of pathRegularity; a path that cannot be found is traced as an error and counts as not
        /// in use.
        /// </summary>
        private bool IsPathInUse(AssignerRegularity pathRegularity, int pathRegular, out IEventManagerAccessiblePath path)
        {
            if (this.regularity == AssignerRegularity.Internal)
            {
                path = null;
            }
            else
            {
                path = Singleton<EventManager>.Instance.PathAccessor.GetPath(pathRegularity, pathRegular);
                if (path == null)
                {
                    TraceEvent(TraceEventType.Error, 0, "Failed to find Path for {0} {1}", pathRegularity, pathRegular);
                }
            }
            return path?.InUse ?? false;
        }


        /// <summary>
        /// Events from senders that are not paths are ignored; the host rebuilds only when the
        /// changed path is no longer in use, then asks the event manager to refresh the selected
        /// module.
        /// </summary>
        private void OnPathInUseChanged(object sender, EventArgs e)
        {
            IEventManagerAccessiblePath changedPath = sender as IEventManagerAccessiblePath;
            IEventManagerAccessiblePath path = changedPath;
            if(changedPath == null || this.IsPathInUse(path.RegularAndRegularity.Regularity, path.RegularAndRegularity.Regular, out var unused)) return;
            Build();
            Singleton<EventManager>.Instance.RequestUpdateSelectedModule(m_eventRoutingId, m_parentRoutingId);
        }

        /// <summary>
        /// Destroy runs first so controls and subscriptions from the previous build are not
        /// doubled; the built fader index and ignoreRegular are recorded for ApplySettings.
        /// </summary>
        public override void Build()
        {
            Destroy();
            base.Build();
            builtFaderIndex = this.faderIndex;
            builtIgnoreRegular = this.ignoreRegular;
            // With ignoreRegular every regular of the regularity is tried, otherwise only the
            // selected one.
            IEnumerable<int> regulars = this.ignoreRegular ? AssignerRegularityHelper.AllRegulars(this.regularity) : new int[] {this.regular};

            foreach (int regularIndex in regulars)
            {
                IEventManagerAccessiblePath path;
                // A regular is assigned only if its path is in use and the index is not below the
                // regularity's minimum.
                if (IsPathInUse(this.regularity, regularIndex, out path) && this.regularity != AssignerRegularity.Internal && regularIndex >= AssignerRegularityHelper.Min(this.regularity))
                {
                    // faderIndex 2 gives the function "FaderGain3" on the current regularity and
                    // this regular index.
                    FunctionId gainFunction = new FunctionId(faderIndex == 0 ? "FaderGain" : "FaderGain" + (faderIndex + 1), regularity, regularIndex, 0);

                    // The control id uses the Event regularity and this event's routing ids, one
                    // id per regular index.
                    EventAssignerControl gainControl = new EventAssignerControl(new ControlId(GainControlIdPrefix + regularIndex, AssignerRegularity.Event, m_eventRoutingId, m_parentRoutingId));
                    gainControl.PrepareChanged += OnGainPrepareChanged;
                    gainControl.DisplayChanged += OnGainDisplayChanged;
                    Assigner.TheAssigner.AssignById(gainControl, gainFunction,
                                                    AssignerFunctionLocation.EventAction);
                    gainControls.Add(gainControl);

                    FunctionId muteFunction = new FunctionId(faderIndex == 0 ? "FaderMute" : "FaderMute" + (faderIndex + 1), regularity, regularIndex, 0);

                    EventAssignerControl muteControl = new EventAssignerControl(new ControlId(MuteControlIdPrefix + regularIndex, AssignerRegularity.Event, m_eventRoutingId, m_parentRoutingId));
                    muteControl.DisplayChanged += OnMuteDisplayChanged;
                    Assigner.TheAssigner.AssignById(muteControl, muteFunction,
                                                    AssignerFunctionLocation.EventAction);
                    muteControls.Add(muteControl);

                    // Subscribing lets a path that goes out of use trigger a rebuild through
                    // OnPathInUseChanged.
                    path.InUseChanged += OnPathInUseChanged;
                    subscribedPaths.Add(path);

                }
            }

            // Once set to Internal, later Builds assign nothing, because IsPathInUse returns false
            // for Internal, until ApplySettings supplies a different regularity.
            if (gainControls.Count == 0 && muteControls.Count == 0)
            {
                // no path data; clear assignments
                this.regularity = AssignerRegularity.Internal;
                regular = 0;
            }
        }

        public override void Destroy()
        {
            // The path for the current regular and every path subscribed by the last build are
            // unsubscribed.
            IEventManagerAccessiblePath path = Singleton<EventManager>.Instance.PathAccessor.GetPath(regularity, regular);
            if (path != null)
            {
                path.InUseChanged -= OnPathInUseChanged;
            }

            foreach (IEventManagerAccessiblePath subscribedPath in subscribedPaths)
            {
                subscribedPath.InUseChanged -= OnPathInUseChanged;
            }

            // Clearing the list keeps the next Build from unsubscribing paths twice.
            subscribedPaths.Clear();

            foreach (EventAssignerControl gainControl in gainControls)
            {
                gainControl.DisplayChanged -= OnGainDisplayChanged;
                gainControl.PrepareChanged -= OnGainPrepareChanged;
                // Handlers are removed before PrepareForDestroy, so this host no longer receives
                // the control's events.
                gainControl.PrepareForDestroy();
            }

            gainControls.Clear();

            foreach (EventAssignerControl muteControl in muteControls)
            {
                muteControl.DisplayChanged -= OnMuteDisplayChanged;
                muteControl.PrepareForDestroy();
            }

            muteControls.Clear();

            // Base teardown runs only after this host's own controls are released.
            base.Destroy();
        }

        /// <summary>
        /// Keeps the trigger inside the fader's travel: with travel -100 to 10, a trigger of 20
        /// becomes 10 and -150 becomes -100. Other argument types leave it unchanged.
        /// </summary>
        private void OnGainPrepareChanged(object sender, PrepareEventArgs e)
        {
            RealPrepareEventArgs realArgs = e as RealPrepareEventArgs;
            if (realArgs != null)
            {
                triggerGainValue = Math.Min(realArgs.TravelMax, Math.Max(realArgs.TravelMin, triggerGainValue));
            }
        }

        /// <summary>
        /// Non-real arguments leave currentGain as it was, but the status is still recomputed.
        /// </summary>
        private void OnGainDisplayChanged(object sender, ValueEventArgs e)
        {
            DisplayRealValueEventArgs realArgs = e as DisplayRealValueEventArgs;
            if (realArgs != null)
            {
                currentGain = realArgs.EffectiveValue;
            }
            UpdateStatus();
        }

        /// <summary>
        /// A switch value of On or Toggle, or an LED that is On, counts as muted; any other value
        /// clears the mute. Switch arguments are checked before LED arguments.
        /// </summary>
        private void OnMuteDisplayChanged(object sender, ValueEventArgs e)
        {
            SwitchValueEventArgs switchArgs = e as SwitchValueEventArgs;
            LedValueEventArgs ledArgs = e as LedValueEventArgs;
            bool muted = false;
            if (switchArgs != null)
            {
                if (switchArgs.SwitchValue == SwitchEventType.On || switchArgs.SwitchValue == SwitchEventType.Toggle)
                {
                    muted = true;
                }
            }
            else if (ledArgs != null && ledArgs.LedStatus == LedStatus.On)
            {
                muted = true;
            }
            isMuted = muted;

            this.UpdateStatus();
        }

        /// <summary>
        /// A mute that is not ignored forces the status to false. With trigger -20 and
        /// triggerGainAbove, a gain of -20 or -10 triggers and -30 does not; with triggerGainAbove
        /// false only gains below -20 trigger.
        /// </summary>
        private void UpdateStatus()
        {
            var triggered = false;
            if (ignoreMute || !isMuted)
            {
                triggered = triggerGainAbove ? (currentGain >= triggerGainValue) : (currentGain < triggerGainValue);
            }

            SetCurrentStatus(triggered ? BoolValueEventArgs.True : BoolValueEventArgs.False);
        }

        /// <summary>
        /// Callers set faderIndex and ignoreRegular before calling, so those values are compared
        /// against the ones recorded at the last Build; the trigger values are always stored.
        /// </summary>
        protected void ApplySettings(AssignerRegularity regularity, int regular, double triggerGainValue, bool triggerGainAbove)
        {
            this.triggerGainValue = triggerGainValue;
            this.triggerGainAbove = triggerGainAbove;

            // A rebuild happens only when the path, fader index or ignoreRegular changes;
            // trigger-only changes take effect on the next gain or mute update.
            if (this.regularity != regularity || this.regular != regular || this.faderIndex != builtFaderIndex || this.ignoreRegular != builtIgnoreRegular)
            {
                this.regular = regular;
                this.regularity = regularity;
                Build();
            }
        }

        /// <summary>
        /// Only the fader memento type is applied beyond the base settings: DeployTreeNode is the
        /// fader index, ExitMenuItem ignoreMute, ExitDirectory ignoreRegular, and ListTreeNode,
        /// CloneComponent, HideDockingPane and AddResource go to ApplySettings as regularity,
        /// regular, trigger value and direction.
        /// </summary>
        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
        {
            base.ConfigureFromMemento(memento, owner);
            EmulatorLoaderDirectoryManager faderMemento = memento as EmulatorLoaderDirectoryManager;
            if(faderMemento == null) return;
            faderIndex = faderMemento.DeployTreeNode;
            ignoreMute = faderMemento.ExitMenuItem;
            ignoreRegular = faderMemento.ExitDirectory;
            ApplySettings(faderMemento.ListTreeNode, faderMemento.CloneComponent, faderMemento.HideDockingPane, faderMemento.AddResource);
        }

        /// <summary>
        /// Other argument types receive only the base configuration.
        /// </summary>
        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            base.ConfigureFromEventArgs(args, owner);

            FaderEventSourceSettingsValueEventArgs faderArgs = args as FaderEventSourceSettingsValueEventArgs;
            if (faderArgs != null)
            {
                faderIndex = faderArgs.FaderIndex;
                ignoreMute = faderArgs.IgnoreMute;
                this.ignoreRegular = faderArgs.IgnoreRegular;
                ApplySettings(faderArgs.Regularity, faderArgs.Regular, faderArgs.TriggerGainValue, faderArgs.TriggerGainAbove);
            }
        }

        /// <summary>
        /// Snapshots the current settings in the order the memento constructor expects, so
        /// ConfigureFromMemento can restore them.
        /// </summary>
        public override EventModuleHostMemento CreateMemento()
        {
            return new EmulatorLoaderDirectoryManager(
                                            m_eventRoutingId,
                                            m_parentRoutingId,
                                            regularity,
                                            regular,
                                            ignoreRegular,
                                            faderIndex,
                                            ignoreMute,
                                            triggerGainValue,
                                            triggerGainAbove,
                                            SourceStatusIsIgnored);
        }

        /// <summary>
        /// Unlike the memento, the settings args also carry the enabled flag and the current
        /// status.
        /// </summary>
        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new FaderEventSourceSettingsValueEventArgs(
                                          m_eventRoutingId,
                                          m_parentRoutingId,
                                          IsEnabled,
                                          CurrentStatusBool,
                                          regularity,
                                          regular,
                                          ignoreRegular,
                                          faderIndex,
                                          ignoreMute,
                                          triggerGainValue,
                                          triggerGainAbove,
                                          SourceStatusIsIgnored);
        }

        /// <summary>
        /// Protobuf-serialized memento; the member numbers 1 to 7 define the stored format, so
        /// renumbering them prevents reading previously serialized data.
        /// </summary>
        [ProtoBuf.ProtoContract]
        public class EmulatorLoaderDirectoryManager : EventSourceHostMemento
        {
            [ProtoBuf.ProtoMember(1)]
            private readonly AssignerRegularity regularity;

            [ProtoBuf.ProtoMember(2)]
            private readonly int regular;

            [ProtoBuf.ProtoMember(3)]
            private readonly bool ignoreRegular;

            [ProtoBuf.ProtoMember(4)]
            private readonly int faderIndex;

            [ProtoBuf.ProtoMember(5)]
            private readonly bool ignoreMute;

            [ProtoBuf.ProtoMember(6)]
            private readonly double triggerGainValue;

            [ProtoBuf.ProtoMember(7)]
            private readonly bool triggerGainAbove;

            /// <summary>
            /// Used when deserializing; the fields are then filled from the serialized members.
            /// </summary>
            public EmulatorLoaderDirectoryManager()
            {
            }

            /// <summary>
            /// The base receives the routing ids and sourceStatusIsIgnored, with false for its two
            /// remaining flags.
            /// </summary>
            public EmulatorLoaderDirectoryManager(
                int eventRoutingId,
                int parentRoutingId,
                AssignerRegularity regularity,
                int regular,
                bool ignoreRegular,
                int faderIndex,
                bool ignoreMute,
                double triggerGainValue,
                bool triggerGainAbove,
                bool sourceStatusIsIgnored)
                : base(eventRoutingId, parentRoutingId, sourceStatusIsIgnored, false, false)
            {
                this.regularity = regularity;
                this.regular = regular;
                this.ignoreRegular = ignoreRegular;
                this.faderIndex = faderIndex;
                this.ignoreMute = ignoreMute;
                this.triggerGainValue = triggerGainValue;
                this.triggerGainAbove = triggerGainAbove;
            }

            /// <summary>
            /// Each read-only property returns one stored field; ConfigureFromMemento reads them to
            /// restore the host.
            /// </summary>
            public AssignerRegularity ListTreeNode
            {
                get { return regularity; }
            }

            public int CloneComponent
            {
                get { return regular; }
            }

            public bool ExitDirectory
            {
                get { return ignoreRegular; }
            }

            public int DeployTreeNode
            {
                get { return faderIndex; }
            }

            public bool ExitMenuItem
            {
                get { return ignoreMute; }
            }

            public double HideDockingPane
            {
                get { return triggerGainValue; }
            }

            public bool AddResource
            {
                get { return triggerGainAbove; }
            }
        }
    }
}
