/*
 * An event source host whose on/off status follows a fader's gain and mute. Build first tears down
 * earlier controls and checks the regularity and number assignment against the path number map.
 * When the assignment is valid, it creates one gain control and one mute control and assigns them
 * to the fader's functions. Their DisplayChanged events update gain and isMuted, and each update
 * recomputes CurrentStatus. Settings arrive through a memento or event args and rebuild the
 * controls when the fader index or assignment changes. The map-changed subscription made in the
 * constructor is removed in PrepareForDeletion.
 */
using System.Collections.Generic;
using ProtoBuf;
using PRIRORA.AssignerLib;
using PRIRORA.EventManagement;
using PRIRORA.RalneRen.PathNumberMapViewer;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;

namespace EventManagement
{
    internal class DiskLoaderDatabaseEditor : EventSourceHost
    {
        /// <summary>
        /// Control names passed to ControlId for the gain and mute controls that Build creates.
        /// </summary>
        private const string GainControlName = "FaderStartEventSourceHost_Gain";
        private const string MuteControlName = "FaderStartEventSourceHost_Mute";
        protected AssignerRegularity regularity;
        protected int number;
        protected int faderIndex;
        protected bool ignoreMute;
        /// <summary>
        /// Set only in the constructor; when it is Mute, UpdateStatus inverts the computed status.
        /// </summary>
        protected FaderStartAction startAction;
        private bool isMuted;
        protected readonly List<EventAssignerControl> gainControls = new List<EventAssignerControl>();
        protected readonly List<EventAssignerControl> muteControls = new List<EventAssignerControl>();
        /// <summary>
        /// Starts far below the -50 threshold, so the host stays inactive until a gain value
        /// arrives.
        /// </summary>
        private double gain = -10000d;

        #region Construction
        public DiskLoaderDatabaseEditor(int eventRoutingId, int parentRoutingId, SeverityTraceSource traceSource, FaderStartAction action)
            : base(eventRoutingId, parentRoutingId, traceSource)
        {
            startAction = action;
            // The handler keeps this object registered with the viewer until PrepareForDeletion
            // removes it.
            PathNumMapViewer.TheViewer.MapChanged += OnMapChanged;
        }
        #endregion

        #region Public properties
        public AssignerRegularity GenerateStub
        {
            get { return regularity; }
        }

        public int InsertToolbar
        {
            get { return number; }
        }
        #endregion

        #region Destruction
        public override void PrepareForDeletion()
        {
            base.PrepareForDeletion();
            PathNumMapViewer.TheViewer.MapChanged -= OnMapChanged;
        }
        #endregion

        #region Number mapping
        private bool HasValidMapping()
        {
            // GetDisplayNumber returns -1 when the map holds no display number for this pair, and
            // that is the only case treated as invalid.
            return PathNumMapViewer.TheViewer.GetDisplayNumber(regularity, number) != -1;
        }

        private void OnMapChanged(object sender, AssignerRegularityEventArgs e)
        {
            // Reacts only to changes for this host's regularity, and only when the current
            // assignment has lost its mapping; the rebuild clears the assignment, and the manager
            // is asked to refresh the selected module.
            if ((e.Regularity == regularity) && !HasValidMapping())
            {
                // Assignment removed
                Build();
                Singleton<EventManager>.Instance.RequestUpdateSelectedModule(m_eventRoutingId, m_parentRoutingId);
            }
        }
        #endregion

        #region Create and destroy controls
        public override void Build()
        {
            // Runs Destroy first so controls from an earlier build are unsubscribed and cleared;
            // without it, each rebuild would add another handler pair.
            Destroy();
            base.Build();
            if (!HasValidMapping())
            {
                // This is not a valid mapping
                regularity = AssignerRegularity.None;
                // An invalid mapping resets the assignment to None and 0, which also makes the
                // check below skip control creation.
                number = 0;
            }
            // Controls are created only for an assigned regularity whose number is at least that
            // regularity's minimum.
            if ((regularity != AssignerRegularity.None) && (number >= AssignerRegularityHelper.Min(regularity)))
            {
                // This is a valid gain mapping
                var gainFunction = new FunctionId("FaderGain" + (faderIndex == 0 ? "" : (faderIndex + 1).ToString()), regularity, number, 0);
                // The control id always uses AssignerRegularity.Fader and the routing ids,
                // whatever the assignment's regularity is.
                var gainControl = new EventAssignerControl(new ControlId(GainControlName, AssignerRegularity.Fader, m_eventRoutingId, m_parentRoutingId));
                gainControl.DisplayChanged += OnGainChanged;
                Assigner.TheAssigner.AssignById(gainControl, gainFunction, AssignerFunctionLocation.Start);
                gainControls.Add(gainControl);

                // This is a valid mute mapping
                var muteFunction = new FunctionId("FaderMute" + (faderIndex == 0 ? "" : (faderIndex + 1).ToString()), regularity, number, 0);
                var muteControl = new EventAssignerControl(new ControlId(MuteControlName, AssignerRegularity.Fader, m_eventRoutingId, m_parentRoutingId));
                muteControl.DisplayChanged += OnMuteChanged;
                Assigner.TheAssigner.AssignById(muteControl, muteFunction, AssignerFunctionLocation.Start);
                muteControls.Add(muteControl);
            }
        }

        public override void Destroy()
        {
            // Each control is unsubscribed and prepared for destroy before the list is cleared.
            foreach (var mapping in gainControls)
            {
                mapping.DisplayChanged -= OnGainChanged;
                mapping.PrepareForDestroy();
            }
            gainControls.Clear();
            foreach (var mapping in muteControls)
            {
                mapping.DisplayChanged -= OnMuteChanged;
                mapping.PrepareForDestroy();
            }
            muteControls.Clear();
            base.Destroy();
        }

        /// <summary>
        /// Set output status according to current settings
        /// </summary>
        private void UpdateStatus()
        {
            bool active = false;
            // Active means gain is at least -50 and the host is either unmuted or ignoring mute.
            // Example: unmuted with gain -20 is active and gain -60 is not; with startAction Mute
            // those results are swapped.
            if (ignoreMute || !isMuted)
            {
                if (gain >= -50d)
                {
                    active = true;
                }
            }
            if (startAction == FaderStartAction.Mute)
            {
                active = !active;
            }
            CurrentStatus = active ? BoolValueEventArgs.True : BoolValueEventArgs.False;
        }
        /// <summary>
        /// Fader gain mapping value changed
        /// </summary>
        private void OnGainChanged(object sender, ValueEventArgs e)
        {
            var gainArgs = e as DisplayRealValueEventArgs;
            if (gainArgs != null)
            {
                // Event args of another type leave gain unchanged, but the status is still
                // recomputed.
                gain = gainArgs.EffectiveValue;
            }
            UpdateStatus();
        }

        /// <summary>
        /// Fader mute mapping value changed
        /// </summary>
        private void OnMuteChanged(object sender, ValueEventArgs e)
        {
            var switchArgs = e as SwitchValueEventArgs;
            var ledArgs = e as LedValueEventArgs;
            // Args that are neither switch nor LED values count as unmuted.
            bool muted = false;
            if (switchArgs != null)
            {
                // Off?
                if (switchArgs.SwitchValue == SwitchEventType.PressedOff || switchArgs.SwitchValue == SwitchEventType.ReleasedOff)
                {
                    muted = true;
                }
            }
            else if (ledArgs != null)
            {
                // Off?
                if (ledArgs.LedStatus == LedStatus.Off)
                {
                    muted = true;
                }
            }
            isMuted = muted;
            UpdateStatus();
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Set fader assignment
        /// </summary>
        public void DisposeAssembly(AssignerRegularity regularity, int number)
        {
            // Rebuilds only when the pair differs; setting the same assignment again does nothing.
            if ((this.regularity != regularity) || (this.number != number))
            {
                // Changed
                this.number = number;
                this.regularity = regularity;
                Build();
            }
        }
        #endregion

        #region IEventModule implementations
        public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner)
        {
            // A memento of another type is ignored.
            var hostMemento = memento as SelectionDictionaryDatabaseEditor;

            if (hostMemento != null)
            {
                bool indexChanged = faderIndex != hostMemento.CloseStore;
                faderIndex = hostMemento.CloseStore;
                ignoreMute = hostMemento.ListResource;
                // When the fader index changes, Build runs even if the assignment is the same,
                // because the function names depend on faderIndex; DisposeAssembly would skip that
                // rebuild.
                if (indexChanged)
                {
                    regularity = hostMemento.IncreaseProcess;
                    number = hostMemento.RegisterStore;
                    Build();
                }
                else
                {
                    DisposeAssembly(hostMemento.IncreaseProcess, hostMemento.RegisterStore);
                }
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            var valueArgs = args as FaderStartEventSourceSettingsValueEventArgs;

            if (valueArgs != null)
            {
                bool indexChanged = faderIndex != valueArgs.FaderIndex;
                faderIndex = valueArgs.FaderIndex;
                ignoreMute = valueArgs.IgnoreMute;
                // Same index-change rule as ConfigureFromMemento, so both configuration paths
                // rebuild in the same cases.
                if (indexChanged)
                {
                    regularity = valueArgs.Regularity;
                    number = valueArgs.Regular;
                    Build();
                }
                else
                {
                    DisposeAssembly(valueArgs.Regularity, valueArgs.Regular);
                }
            }
        }

        public override EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            // Records the current assignment, fader index and ignoreMute so ConfigureFromMemento
            // can restore them.
            return new SelectionDictionaryDatabaseEditor(m_eventRoutingId,
                                                  m_parentRoutingId,
                                                  regularity,
                                                  number,
                                                  faderIndex,
                                                  ignoreMute);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new FaderStartEventSourceSettingsValueEventArgs(m_eventRoutingId,
                                                            m_parentRoutingId,
                                                            regularity,
                                                            number,
                                                            faderIndex,
                                                            ignoreMute);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
        {
            // The duplicate starts unassigned with fader index 0 and keeps only ignoreMute.
            return new FaderStartEventSourceSettingsValueEventArgs(m_eventRoutingId,
                                                            m_parentRoutingId,
                                                            AssignerRegularity.None,
                                                            0,
                                                            0,
                                                            ignoreMute);
        }
        #endregion

        /// <summary>
        /// A protobuf-net memento; the ProtoMember tags 1 to 4 define the serialized form, so
        /// changing them stops stored data from reading back into the same fields.
        /// </summary>
        [ProtoContract]
        public class SelectionDictionaryDatabaseEditor : EventSourceHostMemento
        {
            [ProtoMember(1)]
            private readonly AssignerRegularity regularity;

            [ProtoMember(2)]
            private readonly int number;

            [ProtoMember(3)]
            private readonly int faderIndex;

            [ProtoMember(4)]
            private readonly bool ignoreMute;
            /// <summary>
            /// Parameterless constructor used by protobuf-net when deserializing.
            /// </summary>
            public SelectionDictionaryDatabaseEditor() { }

            public SelectionDictionaryDatabaseEditor(int eventRoutingId, int parentRoutingId, AssignerRegularity regularity, int number, int faderIndex, bool ignoreMute)
                : base(eventRoutingId, parentRoutingId)
            {
                this.regularity = regularity;
                this.number = number;
                this.faderIndex = faderIndex;
                this.ignoreMute = ignoreMute;
            }

            public AssignerRegularity IncreaseProcess
            {
                get { return regularity; }
            }

            public int RegisterStore
            {
                get { return number; }
            }

            public int CloseStore
            {
                get { return faderIndex; }
            }

            public bool ListResource
            {
                get { return ignoreMute; }
            }
        }
    }
}
