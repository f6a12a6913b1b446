/*
 * Turns a fader on a path into an event source status: after Build, two assigner controls follow
 * that fader's gain and mute functions, and each display change recomputes a true or false status
 * in UpdateStatus. Configuration arrives through a memento or settings arguments, which set the
 * fader index and ignore-mute flag and then call SetPath, which rebuilds only when something
 * changed. Build always tears down through Destroy first, forgets a path that is not in use, and
 * subscribes to the path's InUseChanged so the controls are dropped once the path goes out of use.
 * CreateMemento and CollateEventArgs report the current fields back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using ProtoBuf;
using PRIRORA.AssignerLib;
using PRIRORA.EventManagement;
using PRIRORA.EventManagement.Hosts.AudioServerInterfaces;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace EventManagement
{
    internal class FaderStartEventSourceHost : EventSourceHost
    {
        private const string GainControlName = "FaderStartEventSourceHost_Gain";
        private const string MuteControlName = "FaderStartEventSourceHost_Mute";
        protected AssignerRegularity regularity;
        protected int regular;
        protected int faderIndex;
        protected bool ignoreMute;
        protected FaderStartAction action;
        private bool isMuted;
        /// <summary>
        /// Path whose InUseChanged this host subscribed to in the last Build; Destroy unsubscribes
        /// from exactly this one.
        /// </summary>
        private IEventManagerAccessiblePath attachedPath;
        /// <summary>
        /// Fader index and ignore-mute flag as they were at the last Build. SetPath compares
        /// against these because callers assign faderIndex and ignoreMute before calling it.
        /// </summary>
        private int builtFaderIndex;
        private bool builtIgnoreMute;
        protected List<EventAssignerControl> gainControls = new List<EventAssignerControl>();
        protected List<EventAssignerControl> muteControls = new List<EventAssignerControl>();
        /// <summary>
        /// Starts far below the -50 threshold in UpdateStatus, so the source reads as off (or on
        /// for Stop) until a real gain display value arrives.
        /// </summary>
        private double gain = -10000;

        public FaderStartEventSourceHost(int eventRoutingId, int parentRoutingId, SeverityTraceSource traceSource, FaderStartAction action)
            : base(eventRoutingId, parentRoutingId, traceSource)
        {
            this.action = action;
        }

        protected override string DebugTracableTypeName
        {
            get { return "FaderStartEventSourceHost"; }
        }

        public AssignerRegularity Regularity
        {
            get { return regularity; }
        }

        public int Regular
        {
            get { return regular; }
        }

        /// <summary>
        /// Returns false with a null path when regularity is None. Otherwise it looks the path up,
        /// traces an error if it is missing, and returns its InUse flag, or false for a missing
        /// path. A true result therefore guarantees a non-null path.
        /// </summary>
        private bool IsPathInUse(out IEventManagerAccessiblePath path)
        {
            if (regularity == AssignerRegularity.None)
            {
                path = null;
            }
            else
            {
                path = Singleton<EventManager>.Instance.PathAccessor.GetPath(regularity, regular);
                if (path == null)
                    TraceEvent(TraceEventType.Error, 0, "Failed to find Path for {0} {1}", regularity, regular);
            }
            return path?.InUse ?? false;
        }

        /// <summary>
        /// Acts only when the path is no longer in use: Build then clears regularity to None and
        /// removes the controls, and the selected module view is asked to refresh. A change to in
        /// use does nothing here.
        /// </summary>
        private void OnPathInUseChanged(object sender, EventArgs e)
        {
            IEventManagerAccessiblePath path;
            if (!IsPathInUse(out path))
            {
                Build();
                Singleton<EventManager>.Instance.RequestUpdateSelectedModule(m_eventRoutingId, m_parentRoutingId);
            }
        }

        public override void Build()
        {
            // Destroy first unhooks the handlers and controls of any previous build, so repeated
            // Build calls do not stack subscriptions or controls.
            Destroy();
            base.Build();
            builtFaderIndex = faderIndex;
            builtIgnoreMute = ignoreMute;

            IEventManagerAccessiblePath path;
            // A path that is missing or not in use is forgotten: regularity becomes None and
            // regular 0, which CreateMemento and CollateEventArgs then report.
            if (!IsPathInUse(out path))
            {
                regularity = AssignerRegularity.None;
                regular = 0;
            }

            // path is non-null inside this block, since regularity stays non-None only when
            // IsPathInUse returned true.
            if (regularity != AssignerRegularity.None && regular >= AssignerRegularityHelper.Min(regularity))
            {
                // Fader index 0 maps to FaderGain and any index n above 0 to FaderGain followed by
                // n+1; for example, index 2 gives FaderGain3. The mute function name follows the
                // same rule.
                var acWdEvWdVol = new FunctionId("FaderGain" + (faderIndex == 0 ? "" : (faderIndex + 1).ToString()),
                    regularity, regular, 0);
                // The control id uses Event regularity with this host's routing ids, while the
                // assigned function id carries the fader's own regularity and regular.
                var assigner = new EventAssignerControl(new ControlId(GainControlName, AssignerRegularity.Event, m_eventRoutingId, m_parentRoutingId));
                assigner.DisplayChanged += OnGainChanged;
                Assigner.TheAssigner.AssignById(assigner, acWdEvWdVol, AssignerFunctionLocation.Local);
                gainControls.Add(assigner);

                var acWdEvWdMute = new FunctionId("FaderMute" + (faderIndex == 0 ? "" : (faderIndex + 1).ToString()),
                    regularity, regular, 0);
                var switcher = new EventAssignerControl(new ControlId(MuteControlName, AssignerRegularity.Event, m_eventRoutingId, m_parentRoutingId));
                switcher.DisplayChanged += OnMuteChanged;
                Assigner.TheAssigner.AssignById(switcher, acWdEvWdMute, AssignerFunctionLocation.Local);
                muteControls.Add(switcher);
                // update the whole EventModuleHost icon when this device is added or removed
                path.InUseChanged += OnPathInUseChanged;
                attachedPath = path;
            }
        }

        public override void Destroy()
        {
            // Uses the path the handler was attached to in the last Build, which may differ from
            // the current regularity and regular after SetPath.
            IEventManagerAccessiblePath path = attachedPath;
            attachedPath = null;
            if (path != null)
                path.InUseChanged -= OnPathInUseChanged;

            foreach (EventAssignerControl control in gainControls)
            {
                control.DisplayChanged -= OnGainChanged;
                control.PrepareForDestroy();
            }

            gainControls.Clear();

            foreach (EventAssignerControl switcher in muteControls)
            {
                switcher.DisplayChanged -= OnMuteChanged;
                switcher.PrepareForDestroy();
            }

            muteControls.Clear();

            base.Destroy();
        }

        /// <summary>
        /// Status is on when the fader is unmuted (or mute is ignored) and gain is at least -50,
        /// and it is inverted for the Stop action. Example: gain -30 while muted with ignoreMute
        /// false gives false, which Stop turns into true. Gain -60 gives false whatever the mute
        /// state, and true under Stop.
        /// </summary>
        private void UpdateStatus()
        {
            bool status = false;

            if (ignoreMute || !isMuted)
            {
                if (gain >= -50)
                    status = true;
            }

            if (action == FaderStartAction.Stop)
            {
                status = !status;
            }

            SetCurrentStatus(status ? BoolValueEventArgs.True : BoolValueEventArgs.False);
        }

        private void OnGainChanged(object sender, ValueEventArgs e)
        {
            // Display events of other types leave the stored gain unchanged but still recompute
            // the status.
            DisplayRealValueEventArgs ev = e as DisplayRealValueEventArgs;
            if (ev != null)
            {
                gain = ev.EffectiveValue;
            }
            UpdateStatus();
        }

        private void OnMuteChanged(object sender, ValueEventArgs e)
        {
            SwitchValueEventArgs switchArgs = e as SwitchValueEventArgs;
            LedValueEventArgs ledArgs = e as LedValueEventArgs;
            // Any event that is neither a switch at ON or BlinkingOn nor an LED at ON, including
            // other argument types, counts as unmuted.
            bool muted = false;

            if (switchArgs != null)
            {
                if (switchArgs.SwitchValue == SwitchEventType.ON || switchArgs.SwitchValue == SwitchEventType.BlinkingOn)
                {
                    muted = true;
                }
            }
            else {
                if (ledArgs != null)
                {
                    if(ledArgs.LedStatus == LedStatus.ON)
                    {
                        muted = true;
                    }
                }
            }
            isMuted = muted;
            UpdateStatus();
        }
        public void SetPath(AssignerRegularity newRegularity, int newRegular)
        {
            // Rebuilds only when the path, fader index or ignore-mute actually changes, so
            // re-applying the same settings keeps the existing controls.
            if (regularity != newRegularity
                || regular != newRegular
                || faderIndex != builtFaderIndex
                || ignoreMute != builtIgnoreMute)
            {
                // The fields are assigned before Build because Build reads regularity and regular
                // to look up the path.
                regular = newRegular;
                regularity = newRegularity;
                Build();
            }
        }

        public override void ConfigureFromMemento(PRIRORA.EventManagement.EventModuleHost.EventModuleHostMemento memento, PRIRORA.EventManagement.Event owner)
        {
            base.ConfigureFromMemento(memento, owner);
            // Mementos of other types receive only the base configuration; the fader settings stay
            // as they were.
            FaderStartEventSourceHostMemento faderStartMemento = memento as FaderStartEventSourceHostMemento;
            if (faderStartMemento != null)
            {
                // faderIndex and ignoreMute must be set before SetPath so that its comparison with
                // the built values can trigger the rebuild.
                faderIndex = faderStartMemento.FaderIndex;
                ignoreMute = faderStartMemento.IgnoreMute;

                SetPath(faderStartMemento.Regularity, faderStartMemento.Regular);
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, PRIRORA.EventManagement.Event owner)
        {
            base.ConfigureFromEventArgs(args, owner);
            FaderStartEventSourceSettingsValueEventArgs settingsValueEventArgs = args as FaderStartEventSourceSettingsValueEventArgs;
            if (settingsValueEventArgs != null)
            {
                // Same order as ConfigureFromMemento: fader settings first, then SetPath.
                faderIndex = settingsValueEventArgs.FaderIndex;
                ignoreMute = settingsValueEventArgs.IgnoreMute;

                SetPath(settingsValueEventArgs.Regularity, settingsValueEventArgs.Regular);
            }
        }

        public override PRIRORA.EventManagement.EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            // Reports the fields as they are now, so a path dropped by Build is stored as None and
            // 0.
            return new FaderStartEventSourceHostMemento(m_eventRoutingId, m_parentRoutingId, regularity, regular, faderIndex,
                ignoreMute, SourceStatusIsIgnored);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new FaderStartEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, regularity, regular,
                faderIndex, ignoreMute, SourceStatusIsIgnored);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
        {
            // The duplicate gets no path, regular 0 and fader index 0, keeping only ignoreMute and
            // the ignored-status flag, so it starts unbound to any fader.
            return new FaderStartEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, AssignerRegularity.None, 0, 0,
                ignoreMute, SourceStatusIsIgnored);
        }

        [ProtoContract]
        public class FaderStartEventSourceHostMemento : EventSourceHost.EventSourceHostMemento
        {
            /// <summary>
            /// The protobuf field numbers 1 to 4 identify these values in serialized data, so
            /// changing them would read stored mementos into the wrong fields.
            /// </summary>
            [ProtoMember(1)] private readonly AssignerRegularity regularity;
            [ProtoMember(2)] private readonly int regular;
            [ProtoMember(3)] private readonly int faderIndex;
            [ProtoMember(4)] private readonly bool ignoreMute;

            // ReSharper disable once UnusedMember.Local , used for proto-buf
            public FaderStartEventSourceHostMemento() { }

            public FaderStartEventSourceHostMemento(int eventRoutingId, int parentRoutingId, AssignerRegularity regularity, int regular, int faderIndex,
                bool ignoreMute, bool sourceStatusIsIgnored)
                : base(eventRoutingId, parentRoutingId, sourceStatusIsIgnored, false, false)
            {
                this.regularity = regularity;
                this.regular = regular;
                this.faderIndex = faderIndex;
                this.ignoreMute = ignoreMute;
            }

            public AssignerRegularity Regularity
            {
                get { return regularity; }
            }

            public int Regular
            {
                get { return regular; }
            }

            public int FaderIndex
            {
                get { return faderIndex; }
            }

            public bool IgnoreMute
            {
                get { return ignoreMute; }
            }
        }
    }

}
