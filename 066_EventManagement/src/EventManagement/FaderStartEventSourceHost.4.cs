/*
 * Turns the gain and mute of one assigned fader into a true/false event status. Build binds two
 * assigner controls, one to the fader's gain function and one to its mute function, and their
 * DisplayChanged handlers update the cached gain and mute state, after which UpdateTriborol
 * recomputes CurrentStatus. The fader is chosen by Regularity, Regular and the fader index, set
 * through SetRegularity or the Configure methods, and a change of these rebuilds the bindings. A
 * map-changed subscription taken in the constructor rebuilds when the chosen entry disappears, and
 * PrepareForDeletion must be called to release it. The nested memento stores the same settings for
 * protobuf serialisation.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using ProtoBuf;
using PRIRORA.AssignerLib;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using PRIRORA.RalneRen.PathNumberMapViewer;
using PRIRORA.EventManagement;

namespace EventManagement
{
    class FaderStartEventSourceHost : EventSourceHost
    {

        #region Constants
        /// <summary>
        /// Control names for the two assigner controls Build creates, telling the gain control
        /// apart from the mute control under the same routing ids.
        /// </summary>
        private const string FaderStartEventSourceHost_Gain = "FaderStartEventSourceHost_Gain";
        private const string FaderStartEventSourceHost_Mute = "FaderStartEventSourceHost_Mute";
        #endregion // Constants

        #region Member Vars
        protected AssignerRegularity m_Regularity;
        protected int m_Regular;
        protected int m_FaderIndex;
        protected bool m_IgnoreMute;
        protected List<EventAssignerControl> m_GainAssigner = new List<EventAssignerControl>();
        protected List<EventAssignerControl> m_MuteAssigner = new List<EventAssignerControl>();
        protected FaderStartAction m_Action;
        /// <summary>
        /// Last mute state reported by the mute control; false until the first report arrives.
        /// </summary>
        bool m_IsMuted;
        /// <summary>
        /// Starts far below the -50.0 threshold in UpdateTriborol, so if a mute report arrives
        /// before any gain report the fader counts as down.
        /// </summary>
        protected double m_FaderGain = -10000.0;
        #endregion // Member Vars

        #region Construction
        public FaderStartEventSourceHost(int eventRoutingId, int parentRoutingId,
            SeverityTraceSource logger,
            FaderStartAction action)
            : base(eventRoutingId, parentRoutingId, logger)
        {
            m_Action = action;
            // The viewer is a shared instance, so this subscription keeps the host reachable and
            // its handler running until PrepareForDeletion removes it.
            PathNumMapViewer.TheViewer.MapChanged += PathNumMapViewer_MapChanged;
        }
        #endregion // Construction

        #region Public Methods
        public override void PrepareForDeletion()
        {
            base.PrepareForDeletion();
            PathNumMapViewer.TheViewer.MapChanged -= PathNumMapViewer_MapChanged;
        }
        #endregion // Public Methods

        #region Private\protected Methods
        private bool IsValid()
        {
            // Valid only when the current regularity and regular number resolve to an entry in the
            // map viewer.
            return (PathNumMapViewer.TheViewer.GetRegular(m_Regularity, m_Regular) != null);
        }

        private void PathNumMapViewer_MapChanged(object sender, AssignerRegularityEventArgs e)
        {
            if (e.Regularity == m_Regularity)
            {
                // Only a change that makes the selected entry disappear matters: Build then resets
                // the selection to Undefined and 0 and binds no controls, and the update request
                // is sent with this host's routing ids.
                if (!IsValid())
                {
                    Build();

                    Singleton<EventManager>.Instance.RequestUpdateSelectedModule(m_eventRoutingId, m_parentRoutingId);
                }
            }
        }
        #endregion // Proteceted\Private Methods

        #region Properties
        public AssignerRegularity Regularity
        {
            get { return m_Regularity; }
        }

        public int Regular
        {
            get { return m_Regular; }
        }
        #endregion // Properties

        #region EventModule Overrides
        public override void Build()
        {
            // Destroy runs first so the controls from the previous build are unhooked and dropped;
            // without it each rebuild would add another pair of controls and handlers.
            Destroy();

            base.Build();

            // An entry that no longer exists clears the selection, which the check below then
            // treats as unbound.
            if (!IsValid())
            {
                m_Regularity = AssignerRegularity.Undefined;
                m_Regular = 0;
            }

            // Binds only a defined regularity with a number at or above its minimum; otherwise
            // both lists stay empty and CurrentStatus is left as it was.
            if (m_Regularity != AssignerRegularity.Undefined && m_Regular >= AssignerRegularityHelper.Min(m_Regularity))
            {
                // Fader index 0 uses the plain name "FaderGain"; an index n above 0 appends n + 1,
                // so index 2 gives "FaderGain3". The mute function below follows the same scheme.
                FunctionId gainFunctionId = new FunctionId("FaderGain" + (m_FaderIndex == 0 ? "" : (m_FaderIndex + 1).ToString()),
                    m_Regularity, m_Regular, 0);
                EventAssignerControl gainControl = new EventAssignerControl(new ControlId(FaderStartEventSourceHost_Gain,
                    AssignerRegularity.Fader, m_eventRoutingId, m_parentRoutingId));
                gainControl.DisplayChanged += HandleFaderGainChanged;
                Assigner.TheAssigner.AssignById(gainControl,
                    gainFunctionId, AssignerFunctionLocation.Matrix);
                m_GainAssigner.Add(gainControl);

                FunctionId muteFunctionId = new FunctionId("FaderMute" + (m_FaderIndex == 0 ? "" : (m_FaderIndex + 1).ToString()),
                    m_Regularity, m_Regular, 0);
                EventAssignerControl muteControl = new EventAssignerControl(new ControlId(FaderStartEventSourceHost_Mute,
                    AssignerRegularity.Fader, m_eventRoutingId, m_parentRoutingId));
                muteControl.DisplayChanged += HandleFaderMuteChanged;
                Assigner.TheAssigner.AssignById(muteControl,
                    muteFunctionId, AssignerFunctionLocation.Matrix);
                m_MuteAssigner.Add(muteControl);
            }
        }

        public override void Destroy()
        {
            // Each handler is removed so a discarded control no longer updates this host's status;
            // after Build each list holds at most one control.
            foreach (EventAssignerControl eac in m_GainAssigner)
            {
                eac.DisplayChanged -= HandleFaderGainChanged;
                eac.PrepareForDestroy();
            }

            m_GainAssigner.Clear();

            foreach (EventAssignerControl eac in m_MuteAssigner)
            {
                eac.DisplayChanged -= HandleFaderMuteChanged;
                eac.PrepareForDestroy();
            }

            m_MuteAssigner.Clear();

            base.Destroy();
        }

        void UpdateTriborol()
        {
            // Status is true when the mute is ignored or off and the gain is at least -50.0, and
            // TurnOff inverts it. Example: gain -60.0 while unmuted gives false for TurnOn and
            // true for TurnOff; a gain of exactly -50.0 counts as up.
            bool boolEffectiveValue = false;

            if (m_IgnoreMute || !m_IsMuted)
            {
                if (m_FaderGain >= -50.0)
                {
                    boolEffectiveValue = true;
                }
            }

            if (m_Action == FaderStartAction.TurnOff)
            {
                boolEffectiveValue = !boolEffectiveValue;
            }

            CurrentStatus = boolEffectiveValue ? BoolValueEventArgs.True : BoolValueEventArgs.False;
        }
        #endregion // EventModule Overrides
        #region Command Handlers

        private void HandleFaderGainChanged(object sender, ValueEventArgs e)
        {
            // Events of other types leave the cached gain unchanged but still recompute the
            // status.
            DisplayRealValueEventArgs drv = e as DisplayRealValueEventArgs;
            if (drv != null)
            {
                m_FaderGain = drv.EffectiveValue;
            }

            UpdateTriborol();            
        }

        private void HandleFaderMuteChanged(object sender, ValueEventArgs e)
        {
            SwitchValueEventArgs sv = e as SwitchValueEventArgs;
            LedValueEventArgs lv = e as LedValueEventArgs;

            // The mute is cleared by any event that is neither a switch nor an LED event, by a
            // switch event other than State or Trigger, and by an LED status other than On.
            bool muteState = false;
            if (sv != null)
            {
                if (sv.SwitchValue == SwitchEventType.State || sv.SwitchValue == SwitchEventType.Trigger)
                {
                    muteState = true;
                }
            }
            else if (lv != null)
            {
                if (lv.LedStatus == LedStatus.On)
                {
                    muteState = true;
                }
            }

            m_IsMuted = muteState;

            UpdateTriborol();
        }
        #endregion // Command Handlers

        #region Public Methods
        public void SetRegularity(AssignerRegularity regularity, int faderIndex)
        {
            // Rebuilds only on a real change, and the second argument becomes Regular. A call with
            // the current values does nothing, which is why the Configure methods rebuild on their
            // own when only the fader index changed.
            if (m_Regularity != regularity || m_Regular != faderIndex)
            {
                m_Regular = faderIndex;
                m_Regularity = regularity;

                Build();
            }
        }

        #endregion

        #region Overrides
        public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner)
        {
            FaderStartEventSourceHostMemento mem = memento as FaderStartEventSourceHostMemento;
            if (mem != null)
            {
                // Computed before the fields are overwritten. The index and IgnoreMute are stored
                // before SetRegularity, so any Build it runs already uses the new index. A change
                // of IgnoreMute alone rebuilds nothing and leaves the status as it is until the
                // next gain or mute report.
                bool faderOnlyChanged = m_FaderIndex != mem.FaderIndex && m_Regularity == mem.Regularity && m_Regular == mem.Regular;
                m_FaderIndex = mem.FaderIndex;
                m_IgnoreMute = mem.IgnoreMute;
                // A change of the fader index alone rebuilds here, as SetRegularity would not.
                SetRegularity(mem.Regularity, mem.Regular);
                if (faderOnlyChanged)
                    Build();
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            FaderStartEventSourceSettingsValueEventArgs fssvea = args as FaderStartEventSourceSettingsValueEventArgs;
            if (fssvea != null)
            {
                // Same sequence as ConfigureFromMemento, with the settings taken from the event
                // args.
                bool faderOnlyChanged = m_FaderIndex != fssvea.FaderIndex && m_Regularity == fssvea.Regularity && m_Regular == fssvea.Regular;
                m_FaderIndex = fssvea.FaderIndex;
                m_IgnoreMute = fssvea.IgnoreMute;
                SetRegularity(fssvea.Regularity, fssvea.Regular);
                if (faderOnlyChanged)
                    Build();
            }
        }

        public override EventModuleHostMemento CreateMemento()
        {
            // The constructor's miniId parameter receives m_Regular.
            return new FaderStartEventSourceHostMemento(m_eventRoutingId, m_parentRoutingId,
                m_Regularity, m_Regular, m_FaderIndex, m_IgnoreMute);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new FaderStartEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId,
                m_Regularity, m_Regular, m_FaderIndex, m_IgnoreMute);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
        {
            // A duplicate keeps only IgnoreMute. Regularity Undefined, regular 0 and index 0 leave
            // it bound to no fader until it is configured.
            return new FaderStartEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId,
                AssignerRegularity.Undefined, 0, 0, m_IgnoreMute);
        }
        #endregion // Overrides

        #region FaderStartEventSourceHostMemento
        /// <summary>
        /// protobuf-net stores the four fields under tags 1 to 4, so changing those numbers would
        /// stop stored mementos from loading into the matching fields.
        /// </summary>
        [ProtoContract]
        public class FaderStartEventSourceHostMemento : EventSourceHostMemento
        {
            #region Constructor
            /// <summary>
            /// Parameterless constructor for protobuf-net, which creates the instance before
            /// filling its fields.
            /// </summary>
            public FaderStartEventSourceHostMemento() : base()
            {
            }

            public FaderStartEventSourceHostMemento(int eventRoutingId, int parentRoutingId,
                AssignerRegularity regularity, int miniId, int faderIndex, bool ignoreMute)
                : base(eventRoutingId, parentRoutingId)
            {
                m_Regularity = regularity;
                m_Regular = miniId;
                m_FaderIndex = faderIndex;
                m_IgnoreMute = ignoreMute;
            }
            #endregion // Constructor

            #region Member Vars
            [ProtoMember(1)]
            private readonly AssignerRegularity m_Regularity;

            [ProtoMember(2)]
            private readonly int m_Regular;

            [ProtoMember(3)]
            private readonly int m_FaderIndex;

            [ProtoMember(4)]
            private readonly bool m_IgnoreMute;
            #endregion // Member Vars

            #region Properties
            public AssignerRegularity Regularity
            {
                get { return m_Regularity; }
            }

            public int Regular
            {
                get { return m_Regular; }
            }

            public int FaderIndex
            {
                get { return m_FaderIndex; }
            }

            public bool IgnoreMute
            {
                get { return m_IgnoreMute; }
            }
            #endregion // Properties
        } // End class FaderStartEventSourceHostMemento
        #endregion // FaderStartEventSourceHostMemento
    }
}
