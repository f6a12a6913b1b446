/*
 * Fader-driven event sources: FaderEventSourceHost binds assigner controls to the gain and mute
 * functions of one fader, or of every fader in a regularity, and sets its status true while any
 * bound fader meets the trigger test. Settings arrive through SetFader, a memento or settings
 * event args, and those paths call SetFader, which calls UpdateIfAllowed; Update tears everything
 * down with Destroy before rebinding. Gain and mute handlers record values under a lock and re-run
 * the trigger test for that fader. FaderStartEventSourceHost fixes the trigger value and takes its
 * direction from the start action, and both hosts persist through protobuf mementos.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using ProtoBuf;
using PRIRORA.AssignerLib;
using PRIRORA.EventManagement;
using PRIRORA.EventManagement.Hosts.AudioServerInterfaces;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;

namespace EventManagement
{
    /// <summary>
    /// State is keyed by fader number: gainControls, muteControls, faderCurrentValues and
    /// mutedValues all use the index i from Update as key, and eventListCache holds the keys that
    /// currently meet the trigger.
    /// </summary>
    internal class FaderEventSourceHost : EventSourceHost
    {
        /// <summary>
        /// Regularity the watched faders belong to; AssignerRegularity.None means nothing is bound,
        /// and Update sets it back to None when it binds no fader.
        /// </summary>
        protected AssignerRegularity regular;
        /// <summary>
        /// Fader number within regular; watched alone unless ignoreRegular is set, and the only
        /// fader whose gain control may clamp triggerValue.
        /// </summary>
        protected int fader;

        // Use every fader of the regularity instead of the configured one.
        protected bool ignoreRegular;

        // The index appended to the function names (0 for none).
        protected int faderIndex;

        // Trigger on the level even when the fader is muted.
        protected bool ignoreMute;

        #region FaderGainControl
        // The gain controls.
        protected Dictionary<int, EventAssignerControl> gainControls = new Dictionary<int, EventAssignerControl>();

        /// <summary>
        /// Base function names; Update appends faderIndex + 1 to them when faderIndex is not 0.
        /// </summary>
        private const string FaderGain = "FaderGain";

        /// <summary>
        /// Prefix of control ids with the fader number appended, so fader 5 gets
        /// FaderEventSourceHost_Gain5.
        /// </summary>
        private const string FaderGainControl = "FaderEventSourceHost_Gain";
        #endregion // FaderGainControl

        #region FaderMuteControl
        // The mute controls.
        protected Dictionary<int, EventAssignerControl> muteControls = new Dictionary<int, EventAssignerControl>();

        private const string FaderMute = "FaderMute";

        private const string FaderMuteControl = "FaderEventSourceHost_Mute";
        #endregion // FaderMuteControl

        #region TriggerValue
        // The trigger value.
        private double triggerValue;

        // Are we going above the trigger value.
        private bool triggerAbove;
        #endregion // TriggerValue

        // The current values.
        private readonly Dictionary<int, double> faderCurrentValues = new Dictionary<int, double>();
        /// <summary>
        /// Last mute state per fader; a fader takes part in the trigger test only once both this
        /// map and faderCurrentValues hold it.
        /// </summary>
        private readonly Dictionary<int, bool> mutedValues = new Dictionary<int, bool>();
        /// <summary>
        /// Faders that passed the trigger test at their last update; the status is true while this
        /// list is not empty.
        /// </summary>
        private readonly List<int> eventListCache = new List<int>();
        /// <summary>
        /// Guards eventListCache, faderCurrentValues and mutedValues; gainControls and muteControls
        /// are not accessed under it.
        /// </summary>
        private readonly object eventListLock = new object();
        /// <summary>
        /// Paths whose InUseChanged event Update subscribed to, so Destroy can detach each one.
        /// </summary>
        private readonly List<IEventManagerAccessiblePath> subscribedPaths = new List<IEventManagerAccessiblePath>();

        #region Properties

        protected override string DebugTracableTypeName => "FaderEventSourceHost";

        public AssignerRegularity Regularity => regular;
        public int Fader => fader;

        #endregion

        #region C'tors

        /// <summary>
        /// Leaves triggerValue at 0 and triggerAbove false until a SetFader or configure call sets
        /// them.
        /// </summary>
        public FaderEventSourceHost(
            int eventId, 
            int parentId, 
            SeverityTraceSource severity)
            : base(eventId, parentId, severity) {}

        /// <summary>
        /// Sets the trigger directly; no fader is bound until SetFader or a configure call runs.
        /// </summary>
        public FaderEventSourceHost(
            int eventId,
            int parentId,
            SeverityTraceSource severity,
            double triggerValue,
            bool triggerAbove)
            : this(eventId, parentId, severity)
        {
            this.triggerValue = triggerValue;
            this.triggerAbove = triggerAbove;
        }

        #endregion // C'tors

        #region Setup/Teardown
        // Is this path in use?
        private bool SetupPath(AssignerRegularity regular, int regularity, out IEventManagerAccessiblePath path)
        {
            // The check reads the field this.regular, not the parameter; when that is None no
            // lookup happens and the result is false.
            if (this.regular == AssignerRegularity.None)
                path = null;
            else
            {
                path =
                    EventManager.Instance.PathAccessor.GetPath(
                        regular,
                        regularity);

                // A missing path is only traced; the method then returns false, so the caller
                // skips that fader.
                if (path == null)
                {
                    TraceEvent(
                        TraceEventType.Error,
                        0,
                        "Failed to find Path for {0} {1}",
                        regular,
                        regularity);
                }
            }

            // True only when a path was found and reports InUse.
            return path?.InUse ?? false;
        }
        private void PathWentInuseHandler(
            object sender, EventArgs e)
        {
            IEventManagerAccessiblePath path = sender as IEventManagerAccessiblePath;
            IEventManagerAccessiblePath dummy;

            if (path != null)
            {
                // When SetupPath returns false for the path that raised InUseChanged (not in use,
                // not found, or regular None), the controls are rebuilt and an update of the
                // selected module is requested for this host's routing ids.
                if (!SetupPath(path.RegularAndRegularity.Regularity, path.RegularAndRegularity.Regular, out dummy))
                {
                    UpdateIfAllowed();

                    EventManager.Instance.RequestUpdateSelectedModule(m_eventRoutingId, m_parentRoutingId);
                }
            }
        }
        protected override void Update()
        {
            // Destroy runs first so the control dictionaries are empty before the Add calls below,
            // which throw ArgumentException on a key left from an earlier run, and so no handler
            // is attached twice.
            Destroy(); //Clean up first!

            base.Update();

            IEnumerable<int> indexCollection;

            // With ignoreRegular false only the configured fader is watched; with it true every
            // index AllRegulars yields for the regularity is tried.
            if (!ignoreRegular)
                indexCollection = new[] { fader };
            else
                indexCollection = AssignerRegularityHelper.AllRegulars(regular);

            foreach (var i in indexCollection)
            {
                IEventManagerAccessiblePath path;
                // Faders whose path is missing or not in use get no controls and no path
                // subscription.
                if (SetupPath(regular, i, out path))
                {
                    if (regular != AssignerRegularity.None)
                    {
                        // Indices below Min(regular) are skipped as well.
                        if (i >= AssignerRegularityHelper.Min(regular))
                        {

                            #region Fader Gain Configuration
                            // Function name suffix: faderIndex 0 gives FaderGain, 1 gives
                            // FaderGain2, 2 gives FaderGain3; the mute name below follows the same
                            // rule.
                            FunctionId functionId = new FunctionId(
                                FaderGain + (faderIndex != 0 ? (faderIndex + 1).ToString() : ""),
                                regular,
                                i,
                                0);

                            // The control id carries the UI regularity and this host's routing
                            // ids, giving each bound fader its own control.
                            EventAssignerControl aControl =
                                new EventAssignerControl(
                                    new ControlId(
                                        FaderGainControl + i,
                                        AssignerRegularity.UI,
                                        m_eventRoutingId,
                                        m_parentRoutingId));

                            // Add the control to the list.
                            gainControls.Add(i, aControl);

                            // Subscribe to the 'PrepareChanged' event.
                            aControl.PrepareChanged += observeRoutingChange;

                            // Subscribe to the 'DisplayChanged' event.
                            aControl.DisplayChanged += OnSubscribeFaderValueChanged;

                            Assigner.TheAssigner.AssignById(
                                aControl,
                                functionId,
                                AssignerFunctionLocation.Event);
                            #endregion // Fader Gain Configuration

                            #region Fader Mute Configuration
                            functionId = new FunctionId(
                                FaderMute + (faderIndex != 0 ? (faderIndex + 1).ToString() : ""),
                                regular,
                                i,
                                0);

                            aControl =
                                new EventAssignerControl(
                                    new ControlId(
                                        FaderMuteControl + i,
                                        AssignerRegularity.UI,
                                        m_eventRoutingId,
                                        m_parentRoutingId));

                            // Add the control to the list.
                            muteControls.Add(i, aControl);

                            // Subscribe to the 'DisplayChanged' event.
                            aControl.DisplayChanged += OnSubscribeFaderMuteChanged;

                            Assigner.TheAssigner.AssignById(
                                aControl,
                                functionId,
                                AssignerFunctionLocation.Event);
                            #endregion // Fader Mute Configuration

                            #region Setup/Subscribe to a Path.
                            // Only paths in use at this point are subscribed; the list lets
                            // Destroy detach each of them.
                            path.InUseChanged += PathWentInuseHandler;
                            subscribedPaths.Add(path);
                            #endregion // Setup/Subscribe to a Path.
                        }
                    }
                }
            }

            // When no fader was bound, the configuration is reset, so later mementos, settings
            // args and Destroy's path lookup see None and fader 0.
            if ((gainControls.Count == 0) && (muteControls.Count == 0))
            {
                // Empty so set back to none.
                regular = AssignerRegularity.None;
                fader = 0;
            }
        }
        public override void Destroy()
        {
            // Clean up the Path Events.
            IEventManagerAccessiblePath path =
                EventManager.Instance.PathAccessor.GetPath(
                    regular,
                    fader);

            // The configured fader's path and every path that Update subscribed to are unsubscribed here.
            if (path != null)
                path.InUseChanged -= PathWentInuseHandler;

            // Covers every path bound by Update, including the several faders bound when
            // ignoreRegular is set.
            foreach (var subscribedPath in subscribedPaths)
                subscribedPath.InUseChanged -= PathWentInuseHandler;

            // Cleared so the next Update starts a fresh list.
            subscribedPaths.Clear();

            // clean up gains configuration.
            foreach (var assignerControl in gainControls.Values)
            {
                assignerControl.DisplayChanged -= OnSubscribeFaderValueChanged;

                // Unsubscribe from the 'PrepareChanged' event.
                assignerControl.PrepareChanged -= observeRoutingChange;

                assignerControl.PrepareForDestroy();
            }

            gainControls.Clear();

            // clean up mutes configuration.
            foreach (var assignerControl in muteControls.Values)
            {
                assignerControl.DisplayChanged -= OnSubscribeFaderMuteChanged;

                assignerControl.PrepareForDestroy();
            }

            muteControls.Clear();

            // Cleared under the lock because the change handlers write these under the same lock;
            // afterwards each fader needs fresh gain and mute values before it can trigger again.
            lock (eventListLock)
            {
                eventListCache.Clear();
                faderCurrentValues.Clear();
                mutedValues.Clear();
            }

            // base.Destroy runs last, after this class has released its own controls.
            base.Destroy();
        }
        #endregion // Setup/Teardown 

        #region Changed Handler

        /// <summary>
        /// The 'PrepareChanged' event handler.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The 'PrepareEventArgs' instance containing the event data.</param>
        private void observeRoutingChange(object sender, PrepareEventArgs e)
        {
            var senderControl = sender as EventAssignerControl;

            // FirstOrDefault yields 0 when the sender is not one of the gain controls, so the key
            // is 0 in that case.
            var controlForThisChangePath =
                gainControls.Where(kv => kv.Value.Equals(senderControl)).Select(g => g.Key).FirstOrDefault();

            RealPrepareEventArgs realPrepare = e as RealPrepareEventArgs;

            // Only the control bound to the configured fader clamps the trigger. Example: travel
            // -90 to 10 keeps a trigger of -50, but moves 20 to 10 and -120 to -90.
            if (senderControl != null && realPrepare != null && (controlForThisChangePath == fader))
            {
                // Keep the trigger value within the fader travel.
                triggerValue = Math.Min(realPrepare.TravelMax, Math.Max(realPrepare.TravelMin, triggerValue));
            }
        }

        /// <summary>
        /// The 'DisplayChanged' event handler.
        /// </summary>
        private void OnSubscribeFaderValueChanged(object sender, ValueEventArgs e)
        {
            var senderControl = sender as EventAssignerControl;
            // As in observeRoutingChange, the key is 0 when the sender is not found.
            var controlForThisChangePath =
                gainControls.Where(kv => kv.Value.Equals(senderControl)).Select(g => g.Key).FirstOrDefault();

            DisplayRealValueEventArgs realEventArgs = e as DisplayRealValueEventArgs;
            // Only DisplayRealValueEventArgs carries a value to store; the trigger test below runs
            // for any args, using whatever values are already stored.
            if (realEventArgs != null && senderControl != null)
            {
                lock (eventListLock)
                {
                    faderCurrentValues[controlForThisChangePath] = realEventArgs.EffectiveValue;
                }
            }

            // Update the status of the process based on current values.
            OnTriggerConditionUpdate(controlForThisChangePath);
        }

        /// <summary>
        /// The 'DisplayChanged' event handler.
        /// </summary>
        private void OnSubscribeFaderMuteChanged(object sender, ValueEventArgs e)
        {
            var senderControl = sender as EventAssignerControl;
            var controlForThisChangePath =
                muteControls.Where(kv => kv.Value.Equals(senderControl)).Select(g => g.Key).FirstOrDefault();

            SwitchValueEventArgs switchEventArgs = e as SwitchValueEventArgs;
            LedValueEventArgs ledEventArgs = e as LedValueEventArgs;
            // Args other than an engaged or momentary-down switch or a lit LED leave this false,
            // meaning unmuted.
            bool currentValue = false;

            if (switchEventArgs != null)
            {
                if (switchEventArgs.SwitchValue == SwitchEventType.Engage
                    || switchEventArgs.SwitchValue == SwitchEventType.MomentaryDown)
                {
                    currentValue = true;
                }
            }

            else if (ledEventArgs != null)
            {
                if (ledEventArgs.LedStatus == LedStatus.On)
                {
                    currentValue = true;
                }
            }

            // The state is stored even when the args were of neither kind, so such an event
            // records the fader as unmuted.
            if (senderControl != null)
            {
                lock (eventListLock)
                {
                    // Update the internal membership.
                    mutedValues[controlForThisChangePath] = currentValue;
                }
            }

            // Update the status of the process based on current values.
            OnTriggerConditionUpdate(controlForThisChangePath);
        }

        /// <summary>
        /// Update the trigger condition value of the event.
        /// </summary>
        /// <param name="senderControlId">The sender control identifier.</param>
        private void OnTriggerConditionUpdate(int senderControlId)
        {
            bool valueTriggered = false;
            // The fader is removed first and re-added only if it passes, so the list never holds
            // it twice and a fader missing either value drops out.
            lock (eventListLock)
            {
                // Remove the control from the list first.
                eventListCache.Remove(senderControlId);

                // Update the event list. checking the mute value or fader value.
                if (faderCurrentValues.ContainsKey(senderControlId) && mutedValues.ContainsKey(senderControlId))
                {
                    double currentValue = faderCurrentValues[senderControlId];
                    bool isMuted = mutedValues[senderControlId];

                    // Unmuted faders, or any fader when ignoreMute is set, compare the level: an
                    // above test needs value >= triggerValue, a below test value < triggerValue.
                    // With triggerValue -50, -40 passes an above test, -60 a below test, and -50
                    // itself counts as above.
                    if (ignoreMute || !isMuted)
                    {
                        if (triggerAbove ? currentValue >= triggerValue : currentValue < triggerValue)
                        {
                            eventListCache.Add(senderControlId);
                        }
                    }

                    else if (!ignoreMute && !triggerAbove)
                    {
                        // A muted fader, with mute not ignored, passes only a below test and never
                        // an above test. Example: muted at 0 with triggerAbove false passes.
                        eventListCache.Add(senderControlId);
                    }
                }

                // One passing fader is enough to make the status true; the status is set outside
                // the lock.
                valueTriggered = eventListCache.Count > 0;
            }

            // Set the status from the list.
            SetCurrentStatus(valueTriggered?BoolValueEventArgs.True:BoolValueEventArgs.False);
        }

        #endregion // Changed Handler

        /// <summary>
        /// Configures a Trigger.
        /// </summary>
        protected void SetFader(
            AssignerRegularity pRegularity,
            int pFader,
            double pTriggerValue,
            bool pTriggerAbove)
        {
            // All four values are set before UpdateIfAllowed because Update reads regular and
            // fader and the trigger test reads triggerValue and triggerAbove.
            triggerValue = pTriggerValue;
            triggerAbove = pTriggerAbove;
            fader = pFader;
            regular = pRegularity;

            // ReCreate the internal list.
            UpdateIfAllowed();
        }
        #region Memento Handling

        public override void ConfigureFromMemento(
            EventModuleHostMemento memento, Event owner)
        {
            base.ConfigureFromMemento(memento, owner);

            // Mementos of other types leave this class's settings unchanged after the base call.
            FaderEventSourceHostMemento mem = memento as FaderEventSourceHostMemento;

            if (mem != null)
            {
                // Set before SetFader because Update reads faderIndex and ignoreRegular, and the
                // trigger test reads ignoreMute.
                faderIndex = mem.FaderIndex;
                ignoreMute = mem.IgnoreMute;
                ignoreRegular = mem.IgnoreRegular;

                SetFader(
                    mem.Regularity,
                    mem.Fader,
                    mem.TriggerValue,
                    mem.TriggerAbove);
            }
        }

        public override void ConfigureFromEventArgs(
            EventModuleSettingsValueEventArgs args, Event owner)
        {
            base.ConfigureFromEventArgs(args, owner);

            FaderEventSourceSettingsValueEventArgs wsArgs = args as FaderEventSourceSettingsValueEventArgs;

            if (wsArgs != null)
            {
                faderIndex = wsArgs.FaderIndex;
                ignoreMute = wsArgs.IgnoreMute;
                ignoreRegular = wsArgs.IgnoreRegular;
                // The args' Regular value is passed as the fader number.
                SetFader(
                    wsArgs.Regularity,
                    wsArgs.Regular,
                    wsArgs.TriggerGainValue,
                    wsArgs.TriggerGainAbove);
            }
        }

        public override EventModuleHostMemento CreateMemento()
        {
            // The memento takes regularity, fader, ignoreRegular, faderIndex, ignoreMute and then
            // the trigger pair; two swapped ints or bools here would still compile.
            return
                new FaderEventSourceHostMemento(
                    m_eventRoutingId,
                    m_parentRoutingId,
                    regular,
                    fader,
                    ignoreRegular,
                    faderIndex,
                    ignoreMute,
                    triggerValue,
                    triggerAbove,
                    SourceStatusIsIgnored);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new FaderEventSourceSettingsValueEventArgs(
                    m_eventRoutingId,
                    m_parentRoutingId,
                    IsEnabled,
                    CurrentStatusBool,
                    regular,
                    fader,
                    ignoreRegular,
                    faderIndex,
                    ignoreMute,
                    triggerValue,
                    triggerAbove,
                    SourceStatusIsIgnored);
        }

        /// <summary>
        /// Protobuf contract for this host; member numbers 1 to 7 identify the fields in stored
        /// data, so each number must keep its meaning.
        /// </summary>
        [ProtoContract]
            public class FaderEventSourceHostMemento : EventSourceHostMemento
            {
                [ProtoMember(1)]
                private readonly AssignerRegularity regularity;

                [ProtoMember(2)]
                private readonly int fader;

                [ProtoMember(3)]
                private readonly bool ignoreRegular;

                [ProtoMember(4)]
                private readonly int faderIndex;

                [ProtoMember(5)]
                private readonly bool ignoreMute;

                [ProtoMember(6)]
                private readonly double triggerValue;

                [ProtoMember(7)]
                private readonly bool triggerAbove;

                /// <summary>
                /// Default c'tor.
                /// </summary>
                public FaderEventSourceHostMemento()
                {
                }

                /// <summary>
                /// Fills the readonly fields that the getters expose to ConfigureFromMemento.
                /// </summary>
                public FaderEventSourceHostMemento(
                int eventId,
                int parentId,
                AssignerRegularity pRegularity,
                int pFader,
                bool pIgnoreRegular,
                int pFaderIndex,
                bool pIgnoreMute,
                double pTriggerValue,
                bool pTriggerAbove,
                bool pSourceStatusIsIgnored)
                    : base(eventId, parentId, pSourceStatusIsIgnored, false, false)
                {
                    regularity = pRegularity;
                    fader = pFader;
                    ignoreRegular = pIgnoreRegular;
                    faderIndex = pFaderIndex;
                    ignoreMute = pIgnoreMute;
                    triggerValue = pTriggerValue;
                    triggerAbove = pTriggerAbove;
                }

                /// <summary>
                /// The regularity.
                /// </summary>
                public AssignerRegularity Regularity
                {
                    get { return regularity; }
                }

                /// <summary>
                /// The fader.
                /// </summary>
                public int Fader
                {
                    get { return fader; }
                }

                public bool IgnoreRegular
                {
                    get { return ignoreRegular; }
                }

                public int FaderIndex
                {
                    get { return faderIndex; }
                }

                public bool IgnoreMute
                {
                    get { return ignoreMute; }
                }

                public double TriggerValue
                {
                    get { return triggerValue; }
                }

                public bool TriggerAbove
                {
                    get { return triggerAbove; }
                }
            }

        #endregion // Memento Handling
    }
    /// <summary>
    /// Start variant with a fixed trigger of -50 whose direction comes from the action: Mute gives
    /// an above test, any other action a below test.
    /// </summary>
    internal class FaderStartEventSourceHost : FaderEventSourceHost
    {
        #region Private Variables
        // The action that starts the event.
        protected FaderStartAction faderStartAction;
        #endregion // Private Variables

        #region Properties

        protected override string DebugTracableTypeName => "FaderStartEventSourceHost";
        #endregion
        #region C'tors
        public FaderStartEventSourceHost(
            int eventId,
            int parentId,
            SeverityTraceSource severity,
            FaderStartAction pFaderStartAction)
            : base(eventId, parentId, severity, -50, pFaderStartAction == FaderStartAction.Mute)
        {
            faderStartAction = pFaderStartAction;
        }

        /// <summary>
        /// Public two-argument overload; it rebuilds only when regularity or fader differs from the
        /// current pair, so a call with the same pair does not run UpdateIfAllowed.
        /// </summary>
        public void SetFader(AssignerRegularity pRegularity, int pFader)
        {
            if (regular != pRegularity || fader != pFader)
            {
                SetFader(
                    pRegularity,
                    pFader,
                    -50,
                    faderStartAction == FaderStartAction.Mute);
            }
        }
        #endregion // C'tors

        #region Memento Handling

        public override void ConfigureFromMemento(
            EventModuleHostMemento memento, Event owner)
        {
            // The base override casts to FaderEventSourceHostMemento, which this memento type does
            // not derive from, so there only the EventSourceHost part is configured and the fader
            // fields are set here.
            base.ConfigureFromMemento(memento, owner);

            FaderStartEventSourceHostMemento mem = memento as FaderStartEventSourceHostMemento;

            if (mem != null)
            {
                faderIndex = mem.FaderIndex;
                ignoreMute = mem.IgnoreMute;
                // ignoreRegular is not in this memento, so it keeps its current value.
                SetFader(
                    mem.Regularity,
                    mem.Fader);
            }
        }

        public override void ConfigureFromEventArgs(
           EventModuleSettingsValueEventArgs args, Event owner)
        {
            base.ConfigureFromEventArgs(args, owner);

            FaderStartEventSourceSettingsValueEventArgs wsArgs = args as FaderStartEventSourceSettingsValueEventArgs;

            if (wsArgs != null)
            {
                faderIndex = wsArgs.FaderIndex;
                ignoreMute = wsArgs.IgnoreMute;
                SetFader(
                    wsArgs.Regularity,
                    wsArgs.Regular);
            }
        }

        public override EventModuleHostMemento CreateMemento()
        {
            return
                new FaderStartEventSourceHostMemento(
                    m_eventRoutingId,
                    m_parentRoutingId,
                    regular,
                    fader,
                    faderIndex,
                    ignoreMute,
                    SourceStatusIsIgnored);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new FaderStartEventSourceSettingsValueEventArgs(
                    m_eventRoutingId,
                    m_parentRoutingId,
                    IsEnabled,
                    CurrentStatusBool,
                    regular,
                    fader,
                    faderIndex,
                    ignoreMute,
                    SourceStatusIsIgnored);
        }

        /// <summary>
        /// A duplicate keeps the status flags and ignoreMute but carries no fader: regularity None,
        /// fader 0 and faderIndex 0.
        /// </summary>
        public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
        {
            return new FaderStartEventSourceSettingsValueEventArgs(
                    m_eventRoutingId,
                    m_parentRoutingId,
                    IsEnabled,
                    CurrentStatusBool,
                    AssignerRegularity.None,
                    0,
                    0,
                    ignoreMute,
                    SourceStatusIsIgnored);
        }

        /// <summary>
        /// Memory object for reading/writing to file.
        /// </summary>
        [ProtoContract]
        public class FaderStartEventSourceHostMemento : EventSourceHostMemento
        {
            /// <summary>
            /// Tags 1 to 4 identify the stored fields; the trigger is not stored because this host
            /// fixes it.
            /// </summary>
            [ProtoMember(1)]
            private readonly AssignerRegularity regularity;

            [ProtoMember(2)]
            private readonly int fader;

            [ProtoMember(3)]
            private readonly int faderIndex;

            [ProtoMember(4)]
            private readonly bool ignoreMute;

            /// <summary>
            /// Default c'tor.
            /// </summary>
            public FaderStartEventSourceHostMemento()
            {
            }

            public FaderStartEventSourceHostMemento(
                int aEventId,
                int aParentId,
                AssignerRegularity pRegularity,
                int pFader,
                int pFaderIndex,
                bool pIgnoreMute,
                bool pSourceStatusIsIgnored)
                : base(aEventId, aParentId, pSourceStatusIsIgnored, false, false)
            {
                regularity = pRegularity;
                fader = pFader;
                faderIndex = pFaderIndex;
                ignoreMute = pIgnoreMute;
            }

            public AssignerRegularity Regularity
            {
                get { return regularity; }
            }

            public int Fader
            {
                get { return fader; }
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

        #endregion // Memento Handling
    }
    /// <summary>
    /// Assigner function for event actions: it forwards its arguments to
    /// EventManagerAssignerFunction and adds DisplayAs.EventAction.
    /// </summary>
    internal class EventActionAssignerFunction : EventManagerAssignerFunction
    {
        public EventActionAssignerFunction(
            string name,
            AssignerRegularity regularity,
            int regular,
            int index,
            EventManager eventManager)
            : base(name, regularity, regular, index, DisplayAs.EventAction, eventManager)
        {
        }
    }
}
