/*
 * Turns the gain and mute state of one assigned fader into the boolean CurrentStatus of an event
 * source. Build assigns two EventAssignerControls to the "FaderGain" and "FaderMute" functions for
 * the current regularity and index. Their DisplayChanged handlers update fadeLevel and faderOn,
 * and TriggerOn recomputes the status from those two values, ignoreMute and fsaOn. The path number
 * map viewer's MapChanged event is subscribed in the constructor and removed in
 * PrepareForDeletion; it forces a rebuild when the assignment leaves the map. Settings come in
 * through a memento or settings args and go back out through CreateMemento and CollateEventArgs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ProtoBuf;

using PRIRORA.StatusBarLib;
using PRIRORA.AssignerLib;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;
using PRIRORA.RalneRen.EventAndFunctionControlManagement;
using PRIRORA.RalneRen.PathNumberMapViewer;
using PRIRORA.RalneRen.Routing;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;

namespace PRIRORA.EventManagement
{
    internal class FaderEventSourceHost : EventSourceHost
    {
        #region Constants

        /// <summary>
        /// Each ControlId also carries SpecialDisplay and both routing ids, so every host instance
        /// gets its own gain and mute control ids.
        /// </summary>
        private const string FADER_GAIN_CONTROL_ID_ROOT = "FaderStartEventSourceHost_Gain";
        private const string FADER_MUTE_CONTROL_ID_ROOT = "FaderStartEventSourceHost_Mute";

        #endregion

        #region Members

        /// <summary>
        /// A regularity of 0 means unassigned: Build creates no controls while it is 0.
        /// </summary>
        protected AssignerRegularity m_FaderRegularity = 0;
        protected int m_FaderIndex = 0;

        /// <summary>
        /// Picks the function name suffix in Build: 0 gives no suffix, and any other value n gives
        /// n + 1.
        /// </summary>
        protected int currentHost = 0;
        /// <summary>
        /// When true, TriggerOn ignores the mute signal and looks only at fadeLevel.
        /// </summary>
        protected bool ignoreMute;

        /// <summary>
        /// Holds the latest mute signal from srcControl_DisplayChanged, true while the mute switch
        /// is pressed or its LED is on.
        /// </summary>
        private bool faderOn = false;

        /// <summary>
        /// Each list holds at most one control after Build, because Build always calls Destroy
        /// first, which empties both lists.
        /// </summary>
        protected List<EventAssignerControl> gainList = new List<EventAssignerControl>();
        protected List<EventAssignerControl> muteList = new List<EventAssignerControl>();

        private double fadeLevel = -10000.0;            // Put here to make sure we don't default to THERE being fade at the very start, as we don't get a Release, but ONLY a Press, so we assume faded already

        /// <summary>
        /// When this is FaderStartAction.Off, TriggerOn inverts its result.
        /// </summary>
        protected FaderStartAction fsaOn;
        #endregion

        #region Constructors
        public FaderEventSourceHost(int eventRoutingId, int parentRoutingId, FaderStartAction on)
            : base(eventRoutingId, parentRoutingId)
        {
            fsaOn = on;

            // Removal in PrepareForDeletion works with a new delegate instance, because delegates
            // compare equal by target and method.
            PathNumMapViewer.TheViewer.MapChanged += new EventHandler<AssignerRegularityEventArgs>(FaderEventSourceHost_MapChanged);
        }
        #endregion

        #region Getters & Setters
        public AssignerRegularity FaderRegularity
        {
            get { return m_FaderRegularity; }
        }

        public int FaderIndex
        {
            get { return m_FaderIndex; }
        }
        #endregion

        #region PrepareForDeletion
        public override void PrepareForDeletion()
        {
            base.PrepareForDeletion();

            PathNumMapViewer.TheViewer.MapChanged -= new EventHandler<AssignerRegularityEventArgs>(FaderEventSourceHost_MapChanged);
        }
        #endregion

        #region Regularity Map handlers
        private bool IsInMap()
        {
            // True only when the viewer returns a value for the current regularity and index;
            // after Build resets them to 0 this depends on the viewer's answer for (0, 0).
            return PathNumMapViewer.TheViewer.GetRegular(m_FaderRegularity, m_FaderIndex).HasValue;
        }

        // Monitor when a resource changes - when an EE is deleted or moved, it spurs a regularity map change event, for example, 
        // that tells us whether we need to destroy/re-create the UDC
        void FaderEventSourceHost_MapChanged(object sender, AssignerRegularityEventArgs e)
        {
            // Only changes to this fader's regularity matter, and only a loss of the assignment
            // triggers a rebuild; Build then resets the assignment to 0 and creates no controls.
            if (e.Regularity == m_FaderRegularity)
            {
                if (!IsInMap())
                {
                    Build();
                    EventManager.Instance.RequestUpdateSelectedModule(m_eventRoutingId, m_parentRoutingId);        // Push and redraw this event...
                }
            }
        }
        #endregion

        #region Initialisation
        public override void Build()
        {
            // HAS to be here, otherwise cannot remove UDCs
            Destroy();

            base.Build();

            // An assignment that is no longer in the map is dropped, so no controls are created
            // for a stale fader.
            if (!IsInMap())
            {
                m_FaderRegularity = 0;
                m_FaderIndex = 0;                
            }

            if (m_FaderRegularity != 0)
            {
                // Indexes below the regularity's minimum are kept but get no controls.
                if (m_FaderIndex >= AssignerRegularityHelper.Min(m_FaderRegularity))
                {
                    // Example: currentHost 0 gives "FaderGain", and currentHost 2 gives
                    // "FaderGain3"; the mute function below uses the same suffix.
                    FunctionId functionId = new FunctionId("FaderGain" + ((currentHost == 0) ? "" : (currentHost + 1).ToString()), m_FaderRegularity, m_FaderIndex, 0);
                    EventAssignerControl destControl = new EventAssignerControl(new ControlId(FADER_GAIN_CONTROL_ID_ROOT, AssignerRegularity.SpecialDisplay, m_eventRoutingId, m_parentRoutingId));
                    // The handler is attached before AssignById, so a display value pushed during
                    // assignment already reaches fadeLevel.
                    destControl.DisplayChanged += new EventHandler<ValueEventArgs>(V_destControl_DisplayChanged);
                    Assigner.TheAssigner.AssignById(destControl, functionId, AssignerFunctionLocation.Routing);
                    gainList.Add(destControl);

                    FunctionId destFunctionId = new FunctionId("FaderMute" + ((currentHost == 0) ? "" : (currentHost + 1).ToString()), m_FaderRegularity, m_FaderIndex, 0);
                    EventAssignerControl srcControl = new EventAssignerControl(new ControlId(FADER_MUTE_CONTROL_ID_ROOT, AssignerRegularity.SpecialDisplay, m_eventRoutingId, m_parentRoutingId));
                    srcControl.DisplayChanged += new EventHandler<ValueEventArgs>(srcControl_DisplayChanged);
                    Assigner.TheAssigner.AssignById(srcControl, destFunctionId, AssignerFunctionLocation.Routing);
                    muteList.Add(srcControl);
                }
            }
        }

        public override void Destroy()
        {
            // Handlers are detached before PrepareForDestroy, so a destroyed control can no longer
            // change fadeLevel or faderOn.
            foreach (EventAssignerControl eac in gainList)
            {
                eac.DisplayChanged -= new EventHandler<ValueEventArgs>(V_destControl_DisplayChanged);
                eac.PrepareForDestroy();
            }

            gainList.Clear();

            foreach (EventAssignerControl eac in muteList)
            {
                eac.DisplayChanged -= new EventHandler<ValueEventArgs>(srcControl_DisplayChanged);
                eac.PrepareForDestroy();
            }

            muteList.Clear();

            base.Destroy();
        }

        #endregion

        #region Event Monitoring & trigger
        private void TriggerOn()
        {
            // Worked case: with ignoreMute false, faderOn false and fadeLevel -20.0, the output is
            // true; with fadeLevel -60.0, or with faderOn true, it is false.
            bool outputValue = false;

            if (ignoreMute || !faderOn)
            {
                if (fadeLevel >= -50.0)
                {
                    outputValue = true;
                }
            }

            // An Off action inverts the result, so the example with output true becomes False.
            if (fsaOn == FaderStartAction.Off)
            {
                outputValue = !outputValue;
            }

            CurrentStatus = outputValue ? BoolValueEventArgs.True : BoolValueEventArgs.False;
        }

        private void V_destControl_DisplayChanged(object sender, ValueEventArgs e)
        {
            // Display args of other types leave fadeLevel unchanged, but the status is still
            // re-evaluated.
            DisplayRealValueEventArgs drea = e as DisplayRealValueEventArgs;

            if (drea != null)
            {
                fadeLevel = drea.EffectiveValue;
            }

            TriggerOn();
        }

        private void srcControl_DisplayChanged(object sender, ValueEventArgs e)
        {
            SwitchValueEventArgs s = e as SwitchValueEventArgs;
            LedValueEventArgs l = e as LedValueEventArgs;

            // Any other argument type, or a release or idle switch value, clears the mute signal.
            bool mutedSignal = false;

            if (s != null)
            {
                if ((s.SwitchValue == SwitchEventType.Press) || (s.SwitchValue == SwitchEventType.LongPress))
                {
                    mutedSignal = true;
                }
            }
            else if (l != null)
            {
                if (l.LedStatus == LedStatus.On)
                {
                    mutedSignal = true;
                }
            }

            faderOn = mutedSignal;
            TriggerOn();
        }
        #endregion

        #region Regularity & funtioncity Assignment

        public void SetFaderAssignment(AssignerRegularity regularity, int regular)
        {
            // Repeating the same assignment does not rebuild, so a change of only currentHost must
            // call Build directly (see ConfigureFromEventArgs).
            if ((m_FaderRegularity != regularity) || (m_FaderIndex != regular))
            {
                m_FaderIndex = regular;
                m_FaderRegularity = regularity;

                Build();
            }
        }

        #endregion

        #region Memento    // Designer Persistence
        [ProtoContract]
        public class FaderEventSourceHostMemento : EventSourceHostMemento
        {
            /// <summary>
            /// The ProtoMember numbers define the serialized layout of saved designs.
            /// </summary>
            [ProtoMember(1)]
            private readonly AssignerRegularity m_FaderRegularity;

            [ProtoMember(2)]
            private readonly int m_FaderIndex;

            /// <summary>
            /// Stores currentHost, not the fader index.
            /// </summary>
            [ProtoMember(3)]
            private readonly int m_FaderType;

            [ProtoMember(4)]
            private readonly bool m_IgnoreMute;

            /// <summary>
            /// Parameterless constructor for protobuf-net deserialization.
            /// </summary>
            public FaderEventSourceHostMemento()
            {
            }

            public FaderEventSourceHostMemento(int eventRoutingId, int parentRoutingId, AssignerRegularity reg, int i, int t, bool m)
                : base(eventRoutingId, parentRoutingId)
            {
                m_FaderRegularity = reg;
                m_FaderIndex = i;
                m_FaderType = t;
                m_IgnoreMute = m;
            }

            public AssignerRegularity Regularity
            {
                get { return m_FaderRegularity; }
            }

            public int Index
            {
                get { return m_FaderIndex; }
            }

            public int FaderType
            {
                get { return m_FaderType; }
            }

            public bool IgnoreMute
            {
                get { return m_IgnoreMute; }
            }
        }
        #endregion

        #region Configure
        public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner)
        {
            FaderEventSourceHostMemento m = memento as FaderEventSourceHostMemento;
            if (m != null)
            {
                // currentHost is set before SetFaderAssignment so that any rebuild uses the new
                // function name suffix; if the assignment matches the current one, no rebuild
                // happens.
                currentHost = m.FaderType;
                ignoreMute = m.IgnoreMute;

                SetFaderAssignment(m.Regularity, m.Index);
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            FaderStartEventSourceSettingsValueEventArgs FE = args as FaderStartEventSourceSettingsValueEventArgs;
            if (FE != null)
            {
                // The args' FaderIndex is the host selector stored in currentHost, and the args'
                // Regular is the fader index.
                bool hostChanged = (currentHost != FE.FaderIndex);
                bool muteChanged = (ignoreMute != FE.IgnoreMute);

                currentHost = FE.FaderIndex;
                ignoreMute = FE.IgnoreMute;

                // A changed host with an unchanged assignment would be skipped by
                // SetFaderAssignment, so Build is called here to rename the functions.
                if (hostChanged && (m_FaderRegularity == FE.Regularity) && (m_FaderIndex == FE.Regular))
                {
                    Build();
                }
                else
                {
                    SetFaderAssignment(FE.Regularity, FE.Regular);
                }

                // Only ignoreMute changed the inputs to TriggerOn, so the status is recomputed
                // from the last known fade level and mute signal.
                if (muteChanged)
                {
                    TriggerOn();
                }
            }
        }
        #endregion

        #region Getters & Setters
        public override EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            return new FaderEventSourceHostMemento(m_eventRoutingId, m_parentRoutingId, m_FaderRegularity, m_FaderIndex, currentHost, ignoreMute);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new FaderStartEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, m_FaderRegularity, m_FaderIndex, currentHost, ignoreMute);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
        {
            // A duplicate keeps ignoreMute but starts unassigned, with regularity, index and host
            // all 0.
            return new FaderStartEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, 0, 0, 0, ignoreMute);
        }
        #endregion
    }
}
