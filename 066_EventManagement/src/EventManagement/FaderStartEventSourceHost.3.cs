/*
 * Drives an event source's status from a fader's gain and mute displays. It creates two assigner
 * controls for the fader's gain and mute functions and turns their display changes into a true or
 * false CurrentStatus. The constructor subscribes to the path number map viewer's MapChanged
 * event, and PrepareForDeletion removes that subscription. Build always destroys the old controls
 * first. If the current assignment no longer maps to a display number, Build resets it to None and
 * creates no controls. The assignment, fader index and mute-ignore flag are saved in a protobuf
 * memento and in settings event args, and are restored from either through
 * RequestUpdateAssignment.
 */
#region

using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;
using PRIRORA.RalneRen.PathNumberMapViewer;
using PRIRORA.UtilsLib;

#endregion

namespace EventManagement
{
    internal class FaderStartEventSourceHost : EventSourceHost
    {
        #region Fields

        private const string gainControlName = "FaderStartEventSourceHost_Gain";
        private const string muteControlName = "FaderStartEventSourceHost_Mute";
        /// <summary>
        /// The regularity and regular pair is the assignment the controls are built against. Build
        /// resets it to None and 0 when the viewer has no display number for it.
        /// </summary>
        protected AssignerRegularity regularity;
        protected int regular;
        protected List<EventAssignerControl> controls = new List<EventAssignerControl>();
        protected List<EventAssignerControl> muteControls = new List<EventAssignerControl>();
        protected int faderIndex;
        /// <summary>
        /// Holds the faderIndex used by the last Build, so RequestUpdateAssignment can tell when
        /// only the index has changed.
        /// </summary>
        private int builtFaderIndex;
        protected bool ignoreMuteClosed;
        private bool isMuteClosed;
        /// <summary>
        /// Starts far below the -50 threshold in DoSwitchAction, so no signal is reported until a
        /// real gain value arrives.
        /// </summary>
        private double gainValue = -10000;
        protected FaderStartAction action;

        #endregion

        #region Constructor

        public FaderStartEventSourceHost(int eventRoutingId, int parentRoutingId, SeverityTraceSource errorReporter,
            FaderStartAction action)
            : base(eventRoutingId, parentRoutingId, errorReporter)
        {
            this.action = action;
            PathNumMapViewer.TheViewer.MapChanged +=
                new EventHandler<AssignerRegularityEventArgs>(TheViewer_MapChanged);
        }

        #endregion

        #region Properties

        public AssignerRegularity TheRegularity
        {
            get { return regularity; }
        }

        public int TheRegular
        {
            get { return regular; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Removing the MapChanged handler here keeps the viewer from calling into a deleted host.
        /// </summary>
        public override void PrepareForDeletion()
        {
            base.PrepareForDeletion();
            PathNumMapViewer.TheViewer.MapChanged -=
                new EventHandler<AssignerRegularityEventArgs>(TheViewer_MapChanged);
        }

        #endregion

        #region Private methods

        private bool IsMapped()
        {
            // A display number of -1 is treated as the assignment having no mapping.
            int number = PathNumMapViewer.TheViewer.GetDisplayNumber(regularity, regular);
            return number != -1;
        }

        private void TheViewer_MapChanged(object sender, AssignerRegularityEventArgs args)
        {
            // Only a change for this host's regularity that leaves the assignment unmapped
            // triggers a rebuild. Build then resets the assignment to None, and the event manager
            // is asked to refresh the selected module.
            if ((args.Regularity == regularity) && !IsMapped())
            {
                Build();

                Singleton<EventManager>.Instance.RequestUpdateSelectedModule(m_eventRoutingId, m_parentRoutingId);
            }
        }

        public override void Build()
        {
            // Destroy runs first so repeated builds do not pile up controls or duplicate
            // DisplayChanged handlers.
            Destroy();
            base.Build();
            builtFaderIndex = faderIndex;

            if (!IsMapped())
            {
                regularity = AssignerRegularity.None;
                regular = 0;
            }

            if ((regularity != AssignerRegularity.None) && (regular >= AssignerRegularityHelper.Min(regularity)))
            {
                // The function name carries a one-based suffix except for the first fader:
                // faderIndex 0 gives "FaderGain", and faderIndex 2 gives "FaderGain3". The mute
                // function below follows the same rule.
                var functionId = new FunctionId("FaderGain" + ((faderIndex == 0) ? "" : (faderIndex + 1).ToString()),
                    regularity, regular, 0);
                var control =
                    new EventAssignerControl(new ControlId(gainControlName, AssignerRegularity.SignedLargeRange,
                        m_eventRoutingId, m_parentRoutingId));
                control.DisplayChanged += new EventHandler<ValueEventArgs>(control_DisplayChanged);
                Assigner.TheAssigner.AssignById(control, functionId, AssignerFunctionLocation.EventTile);
                controls.Add(control);

                functionId = new FunctionId("FaderMute" + ((faderIndex == 0) ? "" : (faderIndex + 1).ToString()),
                    regularity, regular, 0);
                control =
                    new EventAssignerControl(new ControlId(muteControlName, AssignerRegularity.SignedLargeRange,
                        m_eventRoutingId, m_parentRoutingId));
                control.DisplayChanged += new EventHandler<ValueEventArgs>(control_Mute_DisplayChanged);
                Assigner.TheAssigner.AssignById(control, functionId, AssignerFunctionLocation.EventTile);
                muteControls.Add(control);
            }
        }

        public override void Destroy()
        {
            // Each handler is removed before PrepareForDestroy, and both lists are cleared, so a
            // later Build starts from empty lists.
            foreach (EventAssignerControl control in controls)
            {
                control.DisplayChanged -= new EventHandler<ValueEventArgs>(control_DisplayChanged);
                control.PrepareForDestroy();
            }

            controls.Clear();

            foreach (EventAssignerControl control in muteControls)
            {
                control.DisplayChanged -= new EventHandler<ValueEventArgs>(control_Mute_DisplayChanged);
                control.PrepareForDestroy();
            }

            muteControls.Clear();

            base.Destroy();
        }

        private void DoSwitchAction()
        {
            bool signalPresent = false;

            // The mute state counts only when ignoreMuteClosed is false. Gain must be at least -50
            // either way: for example, gain -40 with mute open gives true, and gain -60 gives
            // false.
            if (ignoreMuteClosed || !isMuteClosed)
            {
                if (gainValue >= -50)
                {
                    signalPresent = true;
                }
            }

            // For this one action, the computed value is inverted before it is published, so gain
            // -40 with mute open yields False.
            if (action == FaderStartAction.StartWhenMuteNotClosedAndAboveFiftyDbsFsd)
            {
                signalPresent = !signalPresent;
            }

            CurrentStatus = signalPresent ? BoolValueEventArgs.True : BoolValueEventArgs.False;
        }

        #endregion

        #region Event handling

        private void control_DisplayChanged(object sender, ValueEventArgs args)
        {
            // Other argument types leave gainValue unchanged, but the status is still worked out
            // again.
            if (args is DisplayRealValueEventArgs)
            {
                gainValue = (args as DisplayRealValueEventArgs).EffectiveValue;
            }

            DoSwitchAction();
        }

        private void control_Mute_DisplayChanged(object sender, ValueEventArgs args)
        {
            // The mute counts as closed only for a switch Start or OnRepeat, or an LED HeldOn. Any
            // other value or argument type sets it open.
            bool muteClosed = false;

            if (args is SwitchValueEventArgs)
            {
                SwitchValueEventArgs switchArgs = args as SwitchValueEventArgs;

                if ((switchArgs.SwitchValue == SwitchEventType.Start) ||
                    (switchArgs.SwitchValue == SwitchEventType.OnRepeat))
                {
                    muteClosed = true;
                }
            }
            else if (args is LedValueEventArgs)
            {
                LedValueEventArgs ledArgs = args as LedValueEventArgs;

                if (ledArgs.LedStatus == LedStatus.HeldOn)
                {
                    muteClosed = true;
                }
            }

            isMuteClosed = muteClosed;

            DoSwitchAction();
        }

        #endregion

        #region EventModule overrides

        public void RequestUpdateAssignment(AssignerRegularity regularity, int regular)
        {
            // Rebuilds only when the assignment or the fader index actually changes, which avoids
            // tearing down the controls unnecessarily.
            if ((this.regularity != regularity) || (this.regular != regular) || (faderIndex != builtFaderIndex))
            {
                // Both fields are stored before Build, because Build reads them to decide whether
                // to create the controls.
                this.regular = regular;
                this.regularity = regularity;

                Build();
            }
        }

        public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner)
        {
            var faderMemento = memento as FaderStartEventSourceHostMemento;
            if (faderMemento != null)
            {
                // faderIndex and ignoreMuteClosed are set before RequestUpdateAssignment, because
                // Build reads faderIndex.
                faderIndex = faderMemento.FaderIndex;
                ignoreMuteClosed = faderMemento.IgnoreMute;
                RequestUpdateAssignment(faderMemento.StartRegularity, faderMemento.StartRegular);
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            var eventSourceHostArgs = args as FaderStartEventSourceSettingsValueEventArgs;
            // Arguments of another type are ignored. Matching ones are applied in the same order
            // as in ConfigureFromMemento, because Build reads faderIndex.
            if (eventSourceHostArgs != null)
            {
                faderIndex = eventSourceHostArgs.FaderIndex;
                ignoreMuteClosed = eventSourceHostArgs.IgnoreMute;
                RequestUpdateAssignment(eventSourceHostArgs.Regularity, eventSourceHostArgs.Regular);
            }
        }

        public override EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            return new FaderStartEventSourceHostMemento(m_eventRoutingId, m_parentRoutingId, regularity, regular,
                faderIndex, ignoreMuteClosed);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new FaderStartEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, regularity, regular,
                faderIndex, ignoreMuteClosed);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
        {
            // The copy keeps only the mute-ignore flag. Its assignment is None, its regular is 0
            // and its fader index is 0, so it starts with no controls until it is assigned.
            return new FaderStartEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId,
                AssignerRegularity.None, 0, 0, ignoreMuteClosed);
        }

        #endregion

        #region Persistence memento

        /// <summary>
        /// Fields are serialized under tags 1 to 4. Changing a tag number stops values saved under
        /// the old tag from being read back into that field.
        /// </summary>
        [ProtoBuf.ProtoContract]
        public class FaderStartEventSourceHostMemento : EventSourceHostMemento
        {
            #region Fields

            [ProtoBuf.ProtoMember(1)] private readonly AssignerRegularity startRegularity;
            [ProtoBuf.ProtoMember(2)] private readonly int startRegular;
            [ProtoBuf.ProtoMember(3)] private readonly int faderIndex;
            [ProtoBuf.ProtoMember(4)] private readonly bool ignoreMute;

            #endregion

            #region Constructor

            /// <summary>
            /// Every field keeps its default value here: regularity's zero value, 0 and false.
            /// </summary>
            public FaderStartEventSourceHostMemento()
            {
            }

            public FaderStartEventSourceHostMemento(int eventRoutingId, int parentRoutingId,
                AssignerRegularity startRegularity, int startRegular, int faderIndex, bool ignoreMute)
                : base(eventRoutingId, parentRoutingId)
            {
                this.startRegularity = startRegularity;
                this.startRegular = startRegular;
                this.faderIndex = faderIndex;
                this.ignoreMute = ignoreMute;
            }

            #endregion

            #region Properties

            public AssignerRegularity StartRegularity
            {
                get { return startRegularity; }
            }

            public int StartRegular
            {
                get { return startRegular; }
            }

            public int FaderIndex
            {
                get { return faderIndex; }
            }

            public bool IgnoreMute
            {
                get { return ignoreMute; }
            }

            #endregion
        }

        #endregion
    }
}
