/*
 * Derives an on/off CurrentStatus from a fader's gain and mute, with the fader chosen by
 * regularity, regular number and fader index. Build discards and recreates two
 * EventAssignerControl listeners assigned to the matching gain and mute functions. Their
 * DisplayChanged callbacks cache the latest gain and mute, then call UpdateStatus. The constructor
 * subscribes to the viewer's MapChanged so a target that disappears is cleared and rebuilt, and
 * PrepareForDeletion must run to remove that subscription. Configuration comes from the nested
 * memento or settings args, and target changes go through AssignControlIds.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.RalneRen.PathNumberMapViewer;
using PRIRORA.UtilsLib;

namespace EventManagement
{
    internal class LineContextActivityService : EventSourceHost
    {
        /// <summary>
        /// Control ids for the two listeners, combined with FaderStart and this host's routing ids.
        /// </summary>
        const string FaderStartEventSourceHost_Gain = "FaderStartEventSourceHost_Gain";
        const string FaderStartEventSourceHost_Mute = "FaderStartEventSourceHost_Mute";
        /// <summary>
        /// The status is on only when the cached gain is at or above this value.
        /// </summary>
        const double MinGain = -50.0;

        protected AssignerRegularity m_eRegularity;
        protected int m_nRegular;
        protected int m_nFaderIndex;
        protected Boolean m_bIgnoreMute;

        protected FaderStartAction m_eAction;
        protected List<EventAssignerControl> m_foundGainViewControls = new List<EventAssignerControl>();
        protected List<EventAssignerControl> m_foundMuteViewControls = new List<EventAssignerControl>();
        /// <summary>
        /// Starts far below MinGain, so the status stays off until a real gain value arrives.
        /// </summary>
        double m_lastGain = -10000;
        bool m_lastMuted;
        
        public LineContextActivityService(Int32 eventRoutingId, Int32 nNextEventId, FaderStartAction eFaderStartAction) : base(eventRoutingId, nNextEventId)
        {
            m_eAction = eFaderStartAction;
            PathNumMapViewer.TheViewer.MapChanged += PathNumberViewerMapChanged;
        }


        public AssignerRegularity Regularity { get { return m_eRegularity; } }
        public Int32 Regular { get { return m_nRegular; } }


        public override void PrepareForDeletion()
        {
            base.PrepareForDeletion();
            PathNumMapViewer.TheViewer.MapChanged -= PathNumberViewerMapChanged;
        }

        /// <summary>
        /// True when the viewer resolves the current regularity and regular. A target of None is
        /// expected to resolve to null.
        /// </summary>
        bool IsAvailable { get { return PathNumMapViewer.TheViewer.GetRegular(m_eRegularity, m_nRegular) != null; } }

        void PathNumberViewerMapChanged(object sender, AssignerRegularityEventArgs e)
        {
            // Reacts only to map changes for this host's regularity, and only when the target has
            // vanished. Build then resets it to None and the selected module is asked to refresh.
            if (e.Regularity == m_eRegularity && !IsAvailable)
            {
                Build();

                Singleton<EventManager>.Instance.RequestUpdateSelectedModule(m_eventRoutingId, m_parentRoutingId);
            }
        }

        public override void Build()
        {
            // Destroy runs first, so repeated Builds never leave earlier controls subscribed. Each
            // list holds at most one control afterwards.
            Destroy();
            base.Build();

            if (!IsAvailable)
            {
                // An unavailable target is cleared for good, and a later map change does not
                // restore it.
                m_eRegularity = AssignerRegularity.None;
                m_nRegular = 0;
            }

            // Also requires the regular number to reach the minimum for the regularity, otherwise
            // no controls are created.
            if (m_eRegularity != AssignerRegularity.None && m_nRegular >= AssignerRegularityHelper.Min(m_eRegularity))
            {
                // Index 0 gives "FaderGain", index 1 gives "FaderGain2", and index 2 gives
                // "FaderGain3". The mute name below follows the same rule.
                FunctionId gainFunctionIdInfo = new FunctionId("FaderGain" + (m_nFaderIndex == 0 ? "" : (m_nFaderIndex + 1).ToString()), m_eRegularity, m_nRegular, 0);

                ControlId gainControlId = new ControlId(FaderStartEventSourceHost_Gain, AssignerRegularity.FaderStart, m_eventRoutingId, m_parentRoutingId);
                EventAssignerControl gainControl = new EventAssignerControl(gainControlId);

                gainControl.DisplayChanged += GainDisplayValueChanged;
                PRIRORA.AssignerLib.Assigner.TheAssigner.AssignById(gainControl, gainFunctionIdInfo, AssignerFunctionLocation.EventSources);

                m_foundGainViewControls.Add(gainControl);

                FunctionId muteFunctionIdInfo = new FunctionId("FaderMute" + (m_nFaderIndex == 0 ? "" : (m_nFaderIndex + 1).ToString()), m_eRegularity, m_nRegular, 0);

                ControlId muteControlId = new ControlId(FaderStartEventSourceHost_Mute, AssignerRegularity.FaderStart, m_eventRoutingId, m_parentRoutingId);
                EventAssignerControl muteControl = new EventAssignerControl(muteControlId);

                muteControl.DisplayChanged += MuteValueChanged;
                PRIRORA.AssignerLib.Assigner.TheAssigner.AssignById(muteControl, muteFunctionIdInfo, AssignerFunctionLocation.EventSources);

                m_foundMuteViewControls.Add(muteControl);
            }
        }

        public override void Destroy()
        {
            foreach (EventAssignerControl control in m_foundGainViewControls)
            {
                control.DisplayChanged -= GainDisplayValueChanged;
                control.PrepareForDestroy();
            }
            m_foundGainViewControls.Clear();

            foreach (EventAssignerControl control in m_foundMuteViewControls)
            {
                control.DisplayChanged -= MuteValueChanged;
                control.PrepareForDestroy();
            }
            m_foundMuteViewControls.Clear();

            base.Destroy();
        }

        /// <summary>
        /// On requires gain at or above MinGain and either mute ignored or not muted, and Not
        /// inverts the result. For example, a gain of -20 while muted with IgnoreMute false gives
        /// off, and with Not it gives on.
        /// </summary>
        void UpdateStatus()
        {
            bool on = false;

            if (m_bIgnoreMute || !m_lastMuted)
            {
                if (m_lastGain >= MinGain)
                {
                    on = true;
                }
            }

            if (m_eAction == FaderStartAction.Not)
            {
                on = !on;
            }

            CurrentStatus = on ? BoolValueEventArgs.True : BoolValueEventArgs.False;
        }

        void GainDisplayValueChanged(object sender, ValueEventArgs args)
        {
            // Values other than real display values keep the old gain but still recompute the
            // status.
            if (args is DisplayRealValueEventArgs realArgs)
            {
                m_lastGain = realArgs.EffectiveValue;
            }

            UpdateStatus();
        }

        void MuteValueChanged(object sender, ValueEventArgs args)
        {
            // Value types other than switch and LED are treated as unmuted.
            bool muted = false;

            if (args is SwitchValueEventArgs switchArgs)
            {
                muted = switchArgs.SwitchValue == SwitchEventType.Press || switchArgs.SwitchValue == SwitchEventType.Instant;
            }
            else if (args is LedValueEventArgs ledArgs)
            {
                muted = ledArgs.LedStatus == LedStatus.On;
            }

            m_lastMuted = muted;

            UpdateStatus();
        }

        public void AssignControlIds(AssignerRegularity eRegularity, Int32 nRegular)
        {
            // An unchanged target skips the rebuild entirely.
            if (m_eRegularity != eRegularity || m_nRegular != nRegular)
            {
                m_nRegular = nRegular;
                m_eRegularity = eRegularity;

                Build();
            }
        }

        #region EventSource members

        public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner)
        {
            SelectionStackActivityService _memento = memento as SelectionStackActivityService;
            if (_memento != null)
            {
                m_nFaderIndex = _memento.FaderIndex;
                m_bIgnoreMute = _memento.IgnoreMute;

                this.AssignControlIds(_memento.Regularity, _memento.Regular);
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            FaderStartEventSourceSettingsValueEventArgs eventArgs = args as FaderStartEventSourceSettingsValueEventArgs;
            if (eventArgs != null)
            {
                // Compared before the fields are overwritten, so the flags record what this call
                // changes.
                bool bFaderChanged = m_nFaderIndex != eventArgs.FaderIndex;
                bool bMuteChanged = m_bIgnoreMute != eventArgs.IgnoreMute;
                m_nFaderIndex      = eventArgs.FaderIndex;
                m_bIgnoreMute = eventArgs.IgnoreMute;

                // With the same target, AssignControlIds would not rebuild, so a fader index
                // change needs Build called directly to reassign to the new function names.
                if (bFaderChanged && m_eRegularity == eventArgs.Regularity && m_nRegular == eventArgs.Regular)
                {
                    Build();
                }
                else
                {
                    this.AssignControlIds(eventArgs.Regularity, eventArgs.Regular);
                }

                // IgnoreMute affects only UpdateStatus, so changing it needs no rebuild.
                if (bMuteChanged)
                {
                    UpdateStatus();
                }
            }
        }

        public override EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            return new SelectionStackActivityService(m_eventRoutingId, m_parentRoutingId, m_eRegularity, m_nRegular, m_nFaderIndex, m_bIgnoreMute);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new FaderStartEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, m_eRegularity, m_nRegular, m_nFaderIndex, m_bIgnoreMute);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
        {
            // Copies keep IgnoreMute but drop the target and fader index, so a duplicate starts
            // unassigned. None of these args or the memento carry the FaderStartAction.
            return new FaderStartEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, AssignerRegularity.None, 0, 0, m_bIgnoreMute);
        }

        #endregion

        /// <summary>
        /// Persisted settings. The ProtoMember numbers, not the field order, define the serialized
        /// layout, so existing numbers must not be reused.
        /// </summary>
        [ProtoBuf.ProtoContract]
        public class SelectionStackActivityService : EventSourceHostMemento
        {
            [ProtoBuf.ProtoMember(2)]
            readonly Int32           m_nRegular;
            [ProtoBuf.ProtoMember(1)]
            readonly AssignerRegularity m_eRegularity;
            [ProtoBuf.ProtoMember(3)]
            readonly int             m_nFaderIndex;
            [ProtoBuf.ProtoMember(4)]
            readonly Boolean         m_bIgnoreMute;

            /// <summary>
            /// Parameterless constructor for ProtoBuf to use when deserializing.
            /// </summary>
            public SelectionStackActivityService() { }

            public SelectionStackActivityService(Int32 nEventId, Int32 nNextEventId, AssignerRegularity regularity, Int32 nRegular, int faderIndex, Boolean ignoreMute) : base(nEventId, nNextEventId)
            {
                m_nRegular = nRegular;
                m_eRegularity = regularity;
                m_nFaderIndex = faderIndex;
                m_bIgnoreMute = ignoreMute;
            }

            public AssignerRegularity Regularity { get { return m_eRegularity; } }
            public Int32 Regular { get { return m_nRegular; } }
            public int FaderIndex { get { return m_nFaderIndex; } }
            public Boolean IgnoreMute { get { return m_bIgnoreMute; } }
        }
    }
}
