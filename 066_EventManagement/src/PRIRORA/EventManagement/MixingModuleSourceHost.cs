/*
 * Drives an event source from fader gain and mute state. Update tears everything down and then
 * picks its regulars: only CurrentRegular when RegularitiesSet is false, otherwise every regular
 * of the configured regularity. For each one whose path is in use, it creates a gain control and a
 * mute control, assigns them to network functions, and subscribes to the path's in-use changes.
 * The display handlers record the latest gain and mute per regular in lock-guarded dictionaries.
 * CheckCondition then recomputes whether any regular meets the trigger and sets the source status.
 * Configuration arrives from a memento or settings event args and is written back out the same
 * ways. FaderStartEventSourceHost fixes the threshold at -50 and derives the direction from its
 * action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.EventManagement.Hosts.AudioServerInterfaces;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.EventManagement
{
    class DiskOptionsDriveConverter : EventSourceHost
    {
        #region Ctor

        private const string SyncObject = "FaderEventSourceHost_Gain";
        private const string SyncObjectMute = "FaderEventSourceHost_Mute";

        /// <summary>
        /// CurrentRegularity and CurrentRegular select the paths watched by Update; Update resets
        /// them to NotSet and 0 when it builds no controls.
        /// </summary>
        protected AssignerRegularity CurrentRegularity;
        protected int CurrentRegular;
        protected bool RegularitiesSet;
        protected int OutputID;
        protected bool IgnoreMute;

        /// <summary>
        /// Trigger threshold compared with fader gain; DisableImage may narrow it to the fader's
        /// travel range once a control reports that range.
        /// </summary>
        private double _triggerGainValue;
        /// <summary>
        /// True means trigger when gain is at or above the threshold; false means trigger when gain
        /// is below it, and also when the fader is muted (unless mute is ignored).
        /// </summary>
        private bool _triggerGainAbove;

        protected Dictionary<int, EventAssignerControl> Gains = new Dictionary<int, EventAssignerControl>();
        protected Dictionary<int, EventAssignerControl> Mutes = new Dictionary<int, EventAssignerControl>();
        /// <summary>
        /// Latest gain and mute state per regular, written by the display handlers and read by
        /// CheckCondition, always under _lockIsTriggered.
        /// </summary>
        private readonly Dictionary<int, double> _gainsDict = new Dictionary<int, double>();
        private readonly Dictionary<int, bool> _mutesDict = new Dictionary<int, bool>();
        /// <summary>
        /// Regulars currently meeting the trigger condition; the source counts as triggered while
        /// this list is non-empty.
        /// </summary>
        private readonly List<int> _isTriggered = new List<int>();
        private readonly Object _lockIsTriggered = new Object();
        /// <summary>
        /// Every path Update subscribed to, kept so Destroy can unsubscribe exactly those.
        /// </summary>
        private readonly List<IEventManagerAccessiblePath> _subscribedPaths = new List<IEventManagerAccessiblePath>();

        public DiskOptionsDriveConverter(int eventNumber, int srcNumber, SeverityTraceSource ts)
            : base(eventNumber, srcNumber, ts)
        {
        }
        
        public DiskOptionsDriveConverter(int eventNumber, int srcNumber, SeverityTraceSource ts, double triggerGainValue, bool triggerGainAbove) : this(eventNumber, srcNumber, ts)
        {
            _triggerGainValue = triggerGainValue;
            _triggerGainAbove = triggerGainAbove;
        }

        protected override string DebugTracableTypeName
        {
            get
            {
                return "FaderEventSourceHost";
            }
        }

        /// <summary>
        /// Gets the regularity covered by this source.
        /// </summary>
        public AssignerRegularity Regularity
        {
            get { return CurrentRegularity; }
        }

        public int Regular
        {
            get { return CurrentRegular; }
        }

        /// <summary>
        /// Returns true only when the path exists and is in use. Note that the NotSet check is on
        /// CurrentRegularity rather than the argument, so an unconfigured source always gets false
        /// without a lookup.
        /// </summary>
        private bool GetPath(AssignerRegularity regularity, int regular, out IEventManagerAccessiblePath path)
        {
            if (CurrentRegularity == AssignerRegularity.NotSet)
            {
                path = null;
            }
            else
            {
                path = Singleton<EventManager>.Instance.PathAccessor.GetPath(regularity, regular);
                if (path == null)
                {
                    // A missing path is traced as an error but otherwise treated like an unused
                    // path.
                    TraceEvent(TraceEventType.Error, 0, "Failed to find Path for {0} {1}", regularity, regular);
                }
            }

            return path != null && path.InUse;
        }

        /// <summary>
        /// Called when the in-use state of a path changes.
        /// </summary>
        /// <param name="sender">Object that originated the event.</param>
        /// <param name="e">Event Arguments.</param>
        protected void MyRoute_IsRoutedChanged(object sender, EventArgs e)
        {
            // Events from senders that are not paths are ignored.
            IEventManagerAccessiblePath path = sender as IEventManagerAccessiblePath;
            //if route deleted, check if this event in use
            IEventManagerAccessiblePath dummy;
            // A rebuild happens only when the changed path is now unused or missing; a path that
            // became or stayed in use leaves the current controls alone.
            if (path != null && !GetPath(path.RegularAndRegularity.Regularity, path.RegularAndRegularity.Regular, out dummy))
            {
                UpdateIfAllowed();
                // Besides rebuilding this source, asks the EventManager to refresh the selected
                // module view for this event and parent.
                Singleton<EventManager>.Instance.RequestUpdateSelectedModule(m_eventRoutingId, m_parentRoutingId);
            }
        }

        protected override void Update()
        {
            // Teardown runs first so the Gains.Add and Mutes.Add calls below start from empty
            // dictionaries; Dictionary.Add throws if a regular's key is already present.
            Destroy();
            base.Update();
            IEnumerable<int> mmEnumerator;
            if (!RegularitiesSet)
            {
                // With RegularitiesSet false only the single configured regular is considered;
                // with it true every regular of the regularity is scanned.
                mmEnumerator = new[] { CurrentRegular };
            }
            else
            {
                mmEnumerator = CurrentRegularity.AllRegulars();
            }

            foreach (int regular in mmEnumerator)
            {
                IEventManagerAccessiblePath p;
               
                if (GetPath(CurrentRegularity, regular, out p))
                {
                    // Regulars below the regularity's minimum are skipped even when their path is
                    // in use.
                    if (CurrentRegularity != AssignerRegularity.NotSet && regular >= CurrentRegularity.Min())
                    {
                        // The function name depends on OutputID: 0 gives "FaderGain", 1 gives
                        // "FaderGain2", 2 gives "FaderGain3".
                        NetworkFunctionId functionId = new NetworkFunctionId("FaderGain" + (OutputID != 0 ? (OutputID + 1).ToString() : ""),
                            CurrentRegularity, regular, 0, AssignerFunctionLocation.AudioServer);

                        // Create the control and store it.
                        var assignerControl = new EventAssignerControl(new ControlId(SyncObject + regular,
                            AssignerRegularity.PerEvent, m_eventRoutingId, m_parentRoutingId));
                        // The control id joins the sync name and the regular (regular 5 gives
                        // "FaderEventSourceHost_Gain5") and is scoped per event by the routing
                        // ids.
                        Gains.Add(regular, assignerControl);
                        // Setup events
                        assignerControl.PrepareChanged += DisableImage;
                        // The prepare handler is attached before AssignById, so a travel range
                        // reported during assignment can already clamp the threshold.
                        assignerControl.DisplayChanged += UnregisterAspect;

                        // Assign the control.
                        Assigner.TheAssigner.AssignById(assignerControl, functionId);

                        // Create the function info for the mute for this gain.
                        var muteFunctionId = new NetworkFunctionId("FaderMute" + (OutputID != 0 ? (OutputID + 1).ToString() : ""),
                            CurrentRegularity, regular, 0, AssignerFunctionLocation.AudioServer);

                        // Get a control for it.
                        var muteControl = new EventAssignerControl(new ControlId(SyncObjectMute + regular,
                            AssignerRegularity.PerEvent, m_eventRoutingId, m_parentRoutingId));

                        // Setup events
                        Mutes.Add(regular, muteControl);
                        // The mute control uses the same naming and OutputID suffix rule as the
                        // gain, with its own sync name.
                        muteControl.DisplayChanged += TestClient;

                        // Assign the control.
                        Assigner.TheAssigner.AssignById(muteControl, muteFunctionId);
                        // Only paths that got controls are subscribed, and each is recorded so
                        // Destroy can detach it.
                        p.InUseChanged += MyRoute_IsRoutedChanged;
                        _subscribedPaths.Add(p);
                    }
                }
            }

            //Clear Regularity and Regular if there are no contexts exit
            if (Gains.Count == 0 && Mutes.Count == 0)
            {
                // When no regular produced controls, the source is reset to unconfigured; GetPath
                // then returns false until a new configuration arrives, and CreateMemento saves
                // NotSet.
                CurrentRegularity = AssignerRegularity.NotSet;
                CurrentRegular = 0;
            }
        }

        /// <summary>
        /// This stops this event from doing more work.
        /// </summary>
        public override void Destroy()
        {
            // The path for CurrentRegular and every path subscribed in Update are unsubscribed here.
            IEventManagerAccessiblePath p = Singleton<EventManager>.Instance.PathAccessor.GetPath(CurrentRegularity, CurrentRegular);
            // Removing a handler that was never attached is a no-op for C# events, so overlap
            // between this path and the subscribed list is harmless.
            if (p != null)
            {
                p.InUseChanged -= MyRoute_IsRoutedChanged;
            }

            foreach (IEventManagerAccessiblePath subscribed in _subscribedPaths)
            {
                subscribed.InUseChanged -= MyRoute_IsRoutedChanged;
            }

            _subscribedPaths.Clear();

            // Handlers are detached before PrepareForDestroy, so the controls cannot call back
            // into this host while they are being torn down.
            foreach (EventAssignerControl fader in Gains.Values)
            {
                // Remove event
                fader.DisplayChanged -= UnregisterAspect;
                fader.PrepareChanged -= DisableImage;
                fader.PrepareForDestroy();
            }

            Gains.Clear();

            foreach (EventAssignerControl fader in Mutes.Values)
            {
                // Remove event
                fader.DisplayChanged -= TestClient;
                fader.PrepareForDestroy();
            }

            Mutes.Clear();

            // Cleared under the same lock the handlers use, so a handler running concurrently
            // never sees half-cleared state.
            lock (_lockIsTriggered)
            {
                _isTriggered.Clear();
                _gainsDict.Clear();
                _mutesDict.Clear();
            }

            base.Destroy();
        }

        /// <summary>
        /// This function limits the trigger gain value to the travel range of the fader.
        /// </summary>
        /// <param name="sender">The Fader Assigner Control which caused the event to fire.</param>
        /// <param name="eventArgs">The prepare arguments holding the travel range.</param>
        private void DisableImage(object sender, PrepareEventArgs eventArgs)
        {
            // Finds the regular by matching the sender against stored controls; FirstOrDefault
            // yields 0 when no control matches.
            int regular = Gains.Where(p => p.Value.Equals(sender as EventAssignerControl)).Select(p => p.Key).FirstOrDefault();
            var realEventArgs = eventArgs as RealPrepareEventArgs;

            if (sender as EventAssignerControl != null && realEventArgs != null
                && regular == Regular)
            {
                // Only the gain control for Regular clamps the threshold; with travel -90 to 10, a
                // threshold of -50 is kept and a threshold of 20 becomes 10.
                _triggerGainValue = Math.Min(realEventArgs.TravelMax, Math.Max(realEventArgs.TravelMin, _triggerGainValue));
            }
        }

        /// <summary>
        /// This function stores the new gain of a fader and checks the trigger condition.
        /// </summary>
        /// <param name="sender">The Fader Assigner Control which caused the event to fire.</param>
        /// <param name="eventArgs">The value arguments holding the gain.</param>
        private void UnregisterAspect(object sender, ValueEventArgs eventArgs)
        {

            // Regular lookup as in DisableImage, with 0 when the sender is not a stored gain
            // control.
            int regular = Gains.Where(p => p.Value.Equals(sender as EventAssignerControl)).Select(p => p.Key).FirstOrDefault();
            var realEventArgs = eventArgs as DisplayRealValueEventArgs;

            if (realEventArgs != null && sender as EventAssignerControl != null)
            {
                lock (_lockIsTriggered)
                {
                    // The effective value is stored only for real display values from an assigner
                    // control; other arguments leave the stored gain unchanged.
                    _gainsDict[regular] = realEventArgs.EffectiveValue;
                }
            }

            // Runs even when nothing was stored, so the status is recomputed from whatever values
            // are already present.
            CheckCondition(regular);
        }

        private void TestClient(object sender, ValueEventArgs eventArgs)
        {
            // Same sender-to-regular lookup as for gains, using the mute controls.
            var regular = Mutes.Where(p => p.Value.Equals(sender as EventAssignerControl)).Select(p => p.Key).FirstOrDefault();
            var switchEventArgs = eventArgs as SwitchValueEventArgs;
            var ledValueEventArgs = eventArgs as LedValueEventArgs;

            // Any argument type other than switch or LED, and any other switch or LED state,
            // counts as unmuted.
            var muted = false;

            if (switchEventArgs != null)
            {
                if (switchEventArgs.SwitchValue == SwitchEventType.Press ||
                    switchEventArgs.SwitchValue == SwitchEventType.On)
                {
                    muted = true;
                }
            }
            else if (ledValueEventArgs != null)
            {
                if (ledValueEventArgs.LedStatus == LedStatus.On)
                {
                    muted = true;
                }
            }

            if (sender as EventAssignerControl != null)
            {
                lock (_lockIsTriggered)
                {
                    // The mute state is stored whenever the sender is an assigner control, so an
                    // unrecognised argument type records false.
                    _mutesDict[regular] = muted;
                }
            }

            CheckCondition(regular);
        }

        /// <summary>
        /// Rebuilds this regular's entry in _isTriggered and then publishes whether any regular is
        /// triggered. SetCurrentStatus is called after the lock is released.
        /// </summary>
        private void CheckCondition(int regular)
        {
            var isTriggered = false;

            lock (_lockIsTriggered)
            {
                // Removing first and re-adding only when the condition holds keeps at most one
                // entry per regular.
                _isTriggered.Remove(regular);

                // A regular is not evaluated until both its gain and its mute have been reported
                // at least once.
                if (_gainsDict.ContainsKey(regular) && _mutesDict.ContainsKey(regular))
                {
                    var gainValue = _gainsDict[regular];
                    var mutesValue = _mutesDict[regular];

                    if (IgnoreMute || !mutesValue)
                    {
                        // Threshold -50 with above set: gain -50 triggers and -60 does not. With
                        // below set: -60 triggers and -50 does not.
                        if (_triggerGainAbove ? gainValue >= _triggerGainValue : gainValue < _triggerGainValue)
                        {
                            _isTriggered.Add(regular);
                        }
                    }
                    else if (!IgnoreMute && !_triggerGainAbove)
                    {
                        // A muted fader counts as triggered in below mode, as though it were fully
                        // closed; in above mode a muted fader is never triggered.
                        _isTriggered.Add(regular);
                    }
                }

                isTriggered = _isTriggered.Count > 0;
            }

            SetCurrentStatus(isTriggered ? BoolValueEventArgs.True : BoolValueEventArgs.False);
        }

        /// <summary>
        /// The threshold and direction are set before UpdateIfAllowed so that any rebuild, and
        /// later clamping, works with the new values.
        /// </summary>
        protected void ConfigureRegularityRegular(AssignerRegularity newRegularity, int newRegularId, double triggerGainValue, bool triggerGainAbove)
        {
            _triggerGainValue = triggerGainValue;
            _triggerGainAbove = triggerGainAbove;

            CurrentRegular = newRegularId;
            CurrentRegularity = newRegularity;

            UpdateIfAllowed();
        }

        /// <summary>
        /// Configures the event from a "client" message.
        /// </summary>
        /// <param name="memento"></param>
        /// <param name="owner"></param>
        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner, bool isFromFileImport)
        {
            // The base settings are applied first; the fader fields are read only when the memento
            // is the fader memento type.
            base.ConfigureFromMemento(memento, owner, isFromFileImport);
            ActivityResolverDriveConverter faderEvent = memento as ActivityResolverDriveConverter;
            if (faderEvent != null)
            {
                // OutputID, IgnoreMute and RegularitiesSet must be set before
                // ConfigureRegularityRegular, because the Update it may trigger reads them.
                OutputID = faderEvent.OutputID;
                IgnoreMute = faderEvent.IgnoreMute;
                RegularitiesSet = faderEvent.RegularitiesSet;
                ConfigureRegularityRegular(faderEvent.Regularity, faderEvent.Regular, faderEvent.TriggerGainValue, faderEvent.TriggerGainAbove);
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            base.ConfigureFromEventArgs(args, owner);
            var faderEventArgs = args as FaderEventSourceSettingsValueEventArgs;
            if (faderEventArgs != null)
            {
                OutputID = faderEventArgs.FaderIndex;
                IgnoreMute = faderEventArgs.IgnoreMute;
                // RegularitiesSet takes the event args' IgnoreRegular flag: when true, every
                // regular of the regularity is watched rather than only the single one.
                RegularitiesSet = faderEventArgs.IgnoreRegular;
                ConfigureRegularityRegular(faderEventArgs.Regularity, faderEventArgs.Regular, faderEventArgs.TriggerGainValue, faderEventArgs.TriggerGainAbove);
            }
        }

        #endregion

        #region Public Methods


        public override EventModuleHostMemento CreateMemento()
        {
            // Arguments follow the memento constructor's order: regularity, regular,
            // RegularitiesSet, OutputID, IgnoreMute, threshold, direction.
            return new ActivityResolverDriveConverter(m_eventRoutingId, m_parentRoutingId, Regularity, Regular,
                RegularitiesSet, OutputID, IgnoreMute, _triggerGainValue, _triggerGainAbove, SourceStatusIsIgnored);
        }

        /// <summary>
        /// This generates an EventModuleSettingsValueEventArgs.
        /// </summary>
        /// <returns>The appropriate EventModuleSettingsValueEventArgs.</returns>
        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            // Carries the live enabled and status values along with the same configuration fields
            // CreateMemento stores.
            return new FaderEventSourceSettingsValueEventArgs
                (m_eventRoutingId, m_parentRoutingId, IsEnabled, CurrentStatusBool, Regularity, Regular, RegularitiesSet
                , OutputID, IgnoreMute, _triggerGainValue, _triggerGainAbove, SourceStatusIsIgnored);
        }
        #endregion

        /// <summary>
        /// Serialized with protobuf-net; the member numbers 1 to 7 identify fields in stored data,
        /// so changing them breaks reading data already saved.
        /// </summary>
        [ProtoBuf.ProtoContract]
        public class ActivityResolverDriveConverter : EventSourceHostMemento
        {
            [ProtoBuf.ProtoMember(1)]
            private readonly AssignerRegularity _regularity;
            [ProtoBuf.ProtoMember(2)]
            private readonly int _regular;
            [ProtoBuf.ProtoMember(3)]
            private readonly bool _regularitiesSet;
            [ProtoBuf.ProtoMember(4)]
            private readonly int _outputID;
            [ProtoBuf.ProtoMember(5)]
            private readonly bool _ignoreMute;
            [ProtoBuf.ProtoMember(6)]
            private readonly double _triggerGainValue;
            [ProtoBuf.ProtoMember(7)]
            private readonly bool _triggerGainAbove;

            //For use of ProtoBuf only.
            public ActivityResolverDriveConverter()
            { }

            /// <summary>
            /// The parameter names differ from the fields they fill: mixingModuleFilter is the
            /// regularity, faderFilter is RegularitiesSet, faderIndex is OutputID, and muteFilter
            /// is IgnoreMute.
            /// </summary>
            public ActivityResolverDriveConverter(int eventRoutingId, int parentRoutingId, AssignerRegularity mixingModuleFilter, int regular
                , bool faderFilter, int faderIndex, bool muteFilter, double triggerGainValue, bool triggerGainAbove, bool sourceStatusIgnored)
                : base(eventRoutingId, parentRoutingId, sourceStatusIgnored, false, false)
            {
                _regularity = mixingModuleFilter;
                _regular = regular;
                _regularitiesSet = faderFilter;
                _outputID = faderIndex;
                _ignoreMute = muteFilter;
                _triggerGainValue = triggerGainValue;
                _triggerGainAbove = triggerGainAbove;
            }

            /// <summary>
            /// Gets the regularity of the last loaded Source.
            /// </summary>
            public AssignerRegularity Regularity
            {
                get
                {
                    return _regularity;
                }
            }

            /// <summary>
            /// Gets the regular of the last loaded Source.
            /// </summary>
            public int Regular
            {
                get
                {
                    return _regular;
                }
            }

            /// <summary>
            /// Gets the regular was set of the last loaded Source.
            /// </summary>
            public bool RegularitiesSet
            {
                get
                {
                    return _regularitiesSet;
                }
            }

            /// <summary>
            /// Gets the fader index of the last loaded Source.
            /// </summary>
            public int OutputID
            {
                get
                {
                    return _outputID;
                }
            }

            /// <summary>
            /// Gets the mute of the last loaded Source.
            /// </summary>
            public bool IgnoreMute
            {
                get
                {
                    return _ignoreMute;
                }
            }

            /// <summary>
            /// Gets the Trigger Gain value of the last loaded Source.
            /// </summary>
            public double TriggerGainValue
            {
                get
                {
                    return _triggerGainValue;
                }
            }

            /// <summary>
            /// Gets the Trigger Gain Above/Below setting of the last loaded Source.
            /// </summary>
            public bool TriggerGainAbove
            {
                get
                {
                    return _triggerGainAbove;
                }
            }

        }

    }

    /// <summary>
    /// A fader-start source: the threshold is fixed at -50 and the above direction is chosen when
    /// the action is Close. It stores only regularity, regular, OutputID and IgnoreMute.
    /// </summary>
    class FaderStartEventSourceHost : DiskOptionsDriveConverter
    {
        #region Ctor

        protected FaderStartAction FaderStartAction;
        /// <summary>
        /// OutputID and IgnoreMute as of the last reconfiguration, compared in
        /// SetMixingModulesForFunction to detect changes made since then.
        /// </summary>
        private int builtOutputID;
        private bool builtIgnoreMute;

        public FaderStartEventSourceHost(int eventRoutingId, int parentRoutingId, SeverityTraceSource severity,
            FaderStartAction fsa)
            : base(eventRoutingId, parentRoutingId, severity, -50, fsa == FaderStartAction.Close)
        {
            FaderStartAction = fsa;
        }
        #endregion

        protected override string DebugTracableTypeName
        {
            get
            {
                return "FaderStartEventSourceHost";
            }
        }

        #region Public Methods
        /// <summary>
        /// Reconfigures only when the regularity, regular, OutputID or IgnoreMute actually
        /// changes, which avoids a needless teardown and rebuild.
        /// </summary>
        public void SetMixingModulesForFunction(AssignerRegularity regularity, int number)
        {
            //Prevents cycling through reinitialization when the type does not change.
            if (Regularity != regularity || Regular != number || OutputID != builtOutputID || IgnoreMute != builtIgnoreMute)
            {
                builtOutputID = OutputID;
                builtIgnoreMute = IgnoreMute;
                // The threshold and direction are re-derived from the action on every
                // reconfiguration rather than taken from stored data.
                ConfigureRegularityRegular(regularity, number, -50, FaderStartAction == FaderStartAction.Close);
            }
        }

        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner, bool isFromFileImport)
        {
            // The base sees a SolutionFactoryDriveConverter, which is not the fader memento type,
            // so only the generic settings apply there; the fields below are handled here.
            base.ConfigureFromMemento(memento, owner, isFromFileImport);
            SolutionFactoryDriveConverter fsStart = memento as SolutionFactoryDriveConverter;
            if (fsStart != null)
            {
                OutputID = fsStart.OutputID;
                IgnoreMute = fsStart.IgnoreMute;
                // OutputID and IgnoreMute are assigned before the call, so the change check
                // compares the new values against the ones last built.
                SetMixingModulesForFunction(fsStart.Regularity, fsStart.Regular);
            }

        }
        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            base.ConfigureFromEventArgs(args, owner);
            FaderStartEventSourceSettingsValueEventArgs fssesvea = args as FaderStartEventSourceSettingsValueEventArgs;
            if (fssesvea != null)
            {
                OutputID = fssesvea.FaderIndex;
                IgnoreMute = fssesvea.IgnoreMute;
                SetMixingModulesForFunction(fssesvea.Regularity, fssesvea.Regular);
            }
        }

        public override EventModuleHostMemento CreateMemento()
        {
            // No threshold or direction is saved, since both follow from FaderStartAction.
            return new SolutionFactoryDriveConverter(m_eventRoutingId, m_parentRoutingId, Regularity, Regular
                , OutputID, IgnoreMute, SourceStatusIsIgnored);
        }

        /// <summary>
        /// This generates an EventModuleSettingsValueEventArgs.
        /// </summary>
        /// <returns>The appropriate EventModuleSettingsValueEventArgs.</returns>
        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new FaderStartEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId
                , IsEnabled, CurrentStatusBool, Regularity, Regular
                , OutputID, IgnoreMute, SourceStatusIsIgnored);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
        {
            // The duplicate gets NotSet, regular 0 and fader index 0, so it keeps IgnoreMute and
            // the status flags but not the fader selection.
            return new FaderStartEventSourceSettingsValueEventArgs
                (m_eventRoutingId, m_parentRoutingId, IsEnabled, CurrentStatusBool
                , AssignerRegularity.NotSet, 0, 0, IgnoreMute, SourceStatusIsIgnored);
        }

        #endregion

        /// <summary>
        /// Protobuf contract with members 1 to 4; as with the fader memento, the numbers must stay
        /// stable to read saved data.
        /// </summary>
        [ProtoBuf.ProtoContract]
        public class SolutionFactoryDriveConverter : EventSourceHostMemento
        {
            [ProtoBuf.ProtoMember(1)]
            private readonly AssignerRegularity _regularity;
            [ProtoBuf.ProtoMember(2)]
            private readonly int _regular;
            [ProtoBuf.ProtoMember(3)]
            private readonly int _outputID;
            [ProtoBuf.ProtoMember(4)]
            private readonly bool _ignoreMute;

            //For use of ProtoBuf only.
            public SolutionFactoryDriveConverter()
            { }

            public SolutionFactoryDriveConverter(int eventRoutingId, int parentRoutingId, AssignerRegularity mixingModuleFilter, int regular
                , int faderIndex, bool muteFilter, bool sourceStatusIgnored)
                : base(eventRoutingId, parentRoutingId, sourceStatusIgnored, false, false)
            {
                _regularity = mixingModuleFilter;
                _regular = regular;
                _outputID = faderIndex;
                _ignoreMute = muteFilter;
            }

            /// <summary>
            /// Gets the regularity of the last loaded Source.
            /// </summary>
            public AssignerRegularity Regularity
            {
                get
                {
                    return _regularity;
                }
            }

            /// <summary>
            /// Gets the regular of the last loaded Source.
            /// </summary>
            public int Regular
            {
                get
                {
                    return _regular;
                }
            }

            /// <summary>
            /// Gets the fader index of the last loaded Source.
            /// </summary>
            public int OutputID
            {
                get
                {
                    return _outputID;
                }
            }

            /// <summary>
            /// Gets the mute of the last loaded Source.
            /// </summary>
            public bool IgnoreMute
            {
                get
                {
                    return _ignoreMute;
                }
            }
        }
    }
}
