/*
 * Turns the state of one mixer fader into an on/off event status and persists its settings. Build
 * assigns two event controls to the fader's gain and mute functions on the engine, and each
 * control's DisplayChanged handler records gain or mute before UpdateStatus recomputes
 * CurrentStatus. Settings arrive through a memento or settings event args, and both go through
 * UncheckForm, which rebuilds only when the path or fader index differs from the last build. A
 * subscription to the path map viewer clears the path and rebuilds when the watched path stops
 * being mapped, so PrepareForDeletion must run to drop that subscription.
 */
using System;
using System.Collections.Generic;
using Event = PRIRORA.EventManagement.Event;
using EventHandler = System.EventHandler;
using EventModuleHost = PRIRORA.EventManagement.EventModuleHost;
using EventModuleHostMemento = PRIRORA.EventManagement.EventModuleHost.EventModuleHostMemento;
using EventModuleSettingsValueEventArgs = PRIRORA.NetworkTypes.Events.EventModuleSettingsValueEventArgs;
using EventSourceHost = PRIRORA.EventManagement.EventSourceHost;
using EventSourceHostMemento = PRIRORA.EventManagement.EventSourceHost.EventSourceHostMemento;
using Math = System.Math;
using AssignerRegularity = PRIRORA.NetworkTypes.AssignerRegularity;
using AssignerRegularityEventArgs = PRIRORA.NetworkTypes.AssignerRegularityEventArgs;
using ValueEventArgs = PRIRORA.NetworkTypes.ValueEventArgs;
using FunctionId = PRIRORA.NetworkTypes.FunctionId;
using MixerId = PRIRORA.NetworkTypes.ControlId;
using Assigner = PRIRORA.AssignerLib.Assigner;
using AssignerFunctionLocation = PRIRORA.NetworkTypes.AssignerFunctionLocation;
using AssignableControl = PRIRORA.AssignerLib.AssignableControl;
using PathNumMapViewer = PRIRORA.RalneRen.PathNumberMapViewer.PathNumMapViewer;
using AssignerControl = PRIRORA.AssignerLib.AssignerControl;
using FaderStartAction = PRIRORA.NetworkTypes.Events.FaderStartAction;
using ControlId = PRIRORA.NetworkTypes.ControlId;
using FaderStartEventSourceSettingsValueEventArgs = PRIRORA.NetworkTypes.Events.FaderStartEventSourceSettingsValueEventArgs;
using SwitchValueEventArgs = PRIRORA.NetworkTypes.SwitchValueEventArgs;
using LedValueEventArgs = PRIRORA.NetworkTypes.LedValueEventArgs;
using FaderGainEventArgs = PRIRORA.EventManagement.FaderGainEventArgs;
using SwitchEventType = PRIRORA.NetworkTypes.SwitchEventType;
using LedStatus = PRIRORA.NetworkTypes.LedStatus;
using ProtoContract = ProtoBuf.ProtoContractAttribute;
using ProtoMember = ProtoBuf.ProtoMemberAttribute;
using Singleton = PRIRORA.UtilsLib.Singleton<PRIRORA.EventManagement.EventManager>;
using AssignerRegularityHelper = PRIRORA.NetworkTypes.AssignerRegularityHelper;
using DisplayRealValueEventArgs = PRIRORA.NetworkTypes.DisplayRealValueEventArgs;

namespace EventManagement
{
    class DomainInvoker : EventSourceHost
    {
        /// <summary>
        /// Names of the two controls; each is combined with the Event regularity and this host's
        /// routing ids into a ControlId, so every host gets its own pair.
        /// </summary>
        private const string gainControlName = @"FaderStartEventSourceHost_Gain";
        private const string muteControlName = @"FaderStartEventSourceHost_Mute";

        /// <summary>
        /// The watched path: a regularity and a regular number within it; Build resets both to
        /// default and 0 whenever the viewer no longer maps them.
        /// </summary>
        protected AssignerRegularity m_regularity;
        protected int m_regular;
        protected int m_faderIndex;
        /// <summary>
        /// Fader index used by the last Build, kept apart from m_faderIndex so UncheckForm can
        /// notice a changed index after callers have already overwritten m_faderIndex.
        /// </summary>
        private int m_builtFaderIndex;
        protected bool m_ignoreMute;
        protected FaderStartAction m_action;

        /// <summary>
        /// Controls made by the last Build; each list holds at most one entry, since Build clears
        /// both through Destroy before adding.
        /// </summary>
        protected List<PRIRORA.AssignerLib.EventAssignerControl> m_gainControls = new List<PRIRORA.AssignerLib.EventAssignerControl>();
        protected List<PRIRORA.AssignerLib.EventAssignerControl> m_muteControls = new List<PRIRORA.AssignerLib.EventAssignerControl>();

        /// <summary>
        /// Starts far below the -85 threshold in UpdateStatus, so the fader counts as closed until
        /// a real gain value arrives.
        /// </summary>
        private double m_gain = -10000;
        private bool m_muted = false;

        public DomainInvoker(int eventRoutingId, int parentRoutingId, FaderStartAction action)
            : base(eventRoutingId, parentRoutingId)
        {
            m_action = action;
            // The viewer holds this handler until PrepareForDeletion removes it, so a host dropped
            // without that call keeps receiving map changes.
            PathNumMapViewer.TheViewer.MapChanged += OnMapChanged;
        }

        public AssignerRegularity CloseVector
        {
            get { return m_regularity; }
        }

        public int BuildSolution
        {
            get { return m_regular; }
        }

        public override void PrepareForDeletion()
        {
            base.PrepareForDeletion();

            PathNumMapViewer.TheViewer.MapChanged -= OnMapChanged;
        }

        private bool IsPathMapped()
        {
            // A null mapped value means the viewer knows no mapping for this path, including the
            // default path set by Build.
            var mappedRegular = PathNumMapViewer.TheViewer.GetRegular(m_regularity, m_regular);
            return mappedRegular.HasValue;
        }

        private void OnMapChanged(object sender, AssignerRegularityEventArgs e)
        {
            // Acts only when the change concerns this host's regularity and the path has just
            // become unmapped; a path that stays mapped keeps its controls.
            if (e.Regularity == m_regularity && !IsPathMapped())
            {
                Build();
                // Build has cleared the path by now, so the manager is asked to refresh the
                // selected module and show the emptied settings.
                Singleton.Instance.RequestUpdateSelectedModule(m_eventRoutingId, m_parentRoutingId);
            }
        }

        public override void Build()
        {
            // Destroy comes first so controls from an earlier build are unhooked and released
            // before new ones are assigned.
            Destroy();
            base.Build();
            m_builtFaderIndex = m_faderIndex;

            // Forgetting an unmapped path here means the memento and settings args later report
            // the default path rather than a stale one.
            if (!IsPathMapped())
            {
                m_regularity = default(AssignerRegularity);
                m_regular = 0;
            }
            // Controls are assigned only for a non-zero regularity with a regular at or above that
            // regularity's minimum; otherwise the host stays without controls and its status is
            // not changed here.
            if (m_regularity != 0 && m_regular >= AssignerRegularityHelper.Min(m_regularity))
            {
                // Index 0 gives "FaderGain"; any other index n gives "FaderGain" followed by n +
                // 1, e.g. index 2 gives "FaderGain3". The mute name below follows the same rule.
                var gainFunction = new FunctionId(@"FaderGain" + (m_faderIndex == 0 ? "" : @"" + (m_faderIndex + 1)), m_regularity, m_regular, 0);
                var gainControlId = new MixerId(gainControlName, AssignerRegularity.Event, m_eventRoutingId, m_parentRoutingId);
                var mixerGain = new PRIRORA.AssignerLib.EventAssignerControl(gainControlId);
                mixerGain.DisplayChanged += OnGainChanged;
                // Gain values then reach OnGainChanged through the control's DisplayChanged event.
                Assigner.TheAssigner.AssignById(mixerGain, gainFunction, AssignerFunctionLocation.Engine);
                m_gainControls.Add(mixerGain);

                var muteFunction = new FunctionId(@"FaderMute" + (m_faderIndex == 0 ? "" : @"" + (m_faderIndex + 1)), m_regularity, m_regular, 0);
                var muteControlId = new MixerId(muteControlName, AssignerRegularity.Event, m_eventRoutingId, m_parentRoutingId);
                var mixerMute = new PRIRORA.AssignerLib.EventAssignerControl(muteControlId);
                mixerMute.DisplayChanged += OnMuteChanged;
                Assigner.TheAssigner.AssignById(mixerMute, muteFunction, AssignerFunctionLocation.Engine);
                m_muteControls.Add(mixerMute);
            }
        }

        public override void Destroy()
        {
            // Handlers are removed before each control is prepared for destruction so those
            // controls no longer report to this host.
            foreach (var control in m_gainControls)
            {
                control.DisplayChanged -= OnGainChanged;
                ((AssignerControl)control).PrepareForDestroy();
            }
            m_gainControls.Clear();

            foreach (var control in m_muteControls)
            {
                control.DisplayChanged -= OnMuteChanged;
                ((AssignerControl)control).PrepareForDestroy();
            }
            m_muteControls.Clear();

            base.Destroy();
        }

        private void UpdateStatus()
        {
            var open = false;
            // Mute blocks opening only when it is not ignored; an open fader also needs a gain of
            // at least -85.
            if (m_ignoreMute || !m_muted)
            {
                if (m_gain >= -85)
                {
                    open = true;
                }
            }

            // A Stop action inverts the result. Example: gain -20, not muted gives open; with Stop
            // the status becomes False.
            if (m_action == FaderStartAction.Stop)
                open = !open;

            CurrentStatus = open ? PRIRORA.NetworkTypes.BoolValueEventArgs.True : PRIRORA.NetworkTypes.BoolValueEventArgs.False;
        }

        private void OnGainChanged(object sender, ValueEventArgs e)
        {
            // Other argument types leave the last gain in place, yet the status is still
            // recomputed.
            var realArgs = e as DisplayRealValueEventArgs;
            if (realArgs != null)
            {
                m_gain = realArgs.EffectiveValue;
            }

            UpdateStatus();
        }

        private void OnMuteChanged(object sender, ValueEventArgs e)
        {
            var switchArgs = e as SwitchValueEventArgs;
            var ledArgs = e as LedValueEventArgs;
            // Switch Pressed or Latched, or LED On, means muted; every other value or argument
            // type clears the mute flag.
            bool isMuted = false;
            if (switchArgs != null)
            {
                if (switchArgs.SwitchValue == SwitchEventType.Pressed || switchArgs.SwitchValue == SwitchEventType.Latched)
                {
                    isMuted = true;
                }
            }
            else if (ledArgs != null && ledArgs.LedStatus == LedStatus.On)
            {
                isMuted = true;
            }
            m_muted = isMuted;
            UpdateStatus();
        }

        public void UncheckForm(AssignerRegularity regularity, int regular)
        {
            // Rebuilds when the path or the fader index changes. Ignore-mute is set by the
            // callers before this, so a change to only that does not reassign the controls.
            if (m_regularity != regularity || m_regular != regular || m_faderIndex != m_builtFaderIndex)
            {
                // Both values are stored before Build because Build reads them and may still reset
                // them to the default path.
                m_regular = regular;
                m_regularity = regularity;
                Build();
            }
        }

        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
        {
            // A memento of another type is ignored and nothing changes.
            var faderMemento = memento as XmlFileToken;
            if (faderMemento != null)
            {
                // Fader index and ignore-mute are set before UncheckForm, which only decides
                // whether to rebuild.
                m_faderIndex = faderMemento.CloseStream;
                m_ignoreMute = faderMemento.SaveOptions;
                UncheckForm(faderMemento.OrderMenu, faderMemento.BatchBuildGroup);
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args)
        {
            var faderArgs = args as FaderStartEventSourceSettingsValueEventArgs;
            if (faderArgs != null)
            {
                m_faderIndex = faderArgs.FaderIndex;
                m_ignoreMute = faderArgs.IgnoreMute;
                UncheckForm(faderArgs.Regularity, faderArgs.Regular);
            }
        }

        public override EventModuleHostMemento CreateMemento()
        {
            // The memento carries the path as it stands now, which is the default path when Build
            // found it unmapped.
            return new XmlFileToken(m_eventRoutingId, m_parentRoutingId, m_regularity, m_regular, m_faderIndex, m_ignoreMute);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            var settings = new FaderStartEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, m_regularity, m_regular, m_faderIndex, m_ignoreMute);
            return settings;
        }

        [ProtoContract]
        public class XmlFileToken : EventSourceHostMemento
        {
            /// <summary>
            /// Protobuf field numbers identify each value in saved data, so changing or reusing
            /// them alters how stored mementos are read back.
            /// </summary>
            [ProtoMember(1)]
            readonly AssignerRegularity m_regularity;
            [ProtoMember(2)]
            readonly int m_regular;
            [ProtoMember(3)]
            readonly int m_faderIndex;
            [ProtoMember(4)]
            readonly bool m_ignoreMute;

            /// <summary>
            /// Deserialization constructor
            /// </summary>
            public XmlFileToken() { }

            public XmlFileToken(int eventRoutingId, int parentRoutingId, AssignerRegularity regularity, int regular, int faderIndex, bool ignoreMute)
                : base(eventRoutingId, parentRoutingId)
            {
                m_regularity = regularity;
                m_regular = regular;
                m_faderIndex = faderIndex;
                m_ignoreMute = ignoreMute;
            }

            /// <summary>
            /// OrderMenu, BatchBuildGroup, CloseStream and SaveOptions return path regularity,
            /// regular, fader index and ignore-mute, in that order, for ConfigureFromMemento.
            /// </summary>
            public AssignerRegularity OrderMenu
            {
                get { return m_regularity; }
            }

            public int BatchBuildGroup
            {
                get { return m_regular; }
            }

            public int CloseStream
            {
                get { return m_faderIndex; }
            }
            public bool SaveOptions
            {
                get { return m_ignoreMute; }
            }
        }
    }
}
