/*
 * Turns the LED state of functions assigned through the assigner into a boolean event status.
 * Update first calls Destroy. For a function id with nonzero regularity and location, it then
 * creates one EventAssignerControl per regular: every regular of the regularity when
 * m_ignoreRegular is set, otherwise only the configured one. Each control gets the
 * OnDisplayChanged handler and is assigned by id. OnDisplayChanged tracks which controls have a
 * lit LED and reports True while any do. m_lock guards both lists between Update, Destroy and
 * display callbacks, and configuration from a memento or settings ends in UpdateIfAllowed.
 */
namespace EventManagement
{
    using System;
    using System.Collections.Generic;
    using ProtoBuf;
    using PRIRORA.AssignerLib;
    using PRIRORA.EventManagement;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.Events;

    internal class FunctionEventSourceHost : PRIRORA.EventManagement.EventSourceHost
    {
        private const string TypeName = "FunctionEventSourceHost";
        /// <summary>
        /// When true, Update listens on every regular of the function's regularity instead of only
        /// the configured regular.
        /// </summary>
        protected bool m_ignoreRegular;
        protected string m_displayName;

        /// <summary>
        /// Stays null until configured; while null, Update creates no listeners.
        /// </summary>
        protected NetworkFunctionId m_functionId;

        /// <summary>
        ///     List of assigner controls being listened to
        /// </summary>
        protected List<EventAssignerControl> m_listenerControls = new List<EventAssignerControl>();

        /// <summary>
        ///     List of assigner controls who have LEDs on
        /// </summary>
        protected List<ControlId> m_activeControls = new List<ControlId>();

        /// <summary>
        ///     Synchronisation object to protect member data accessed by two threads
        /// </summary>
        private object m_lock = new object();

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="eventRoutingId">Routing identifier of this event source</param>
        /// <param name="parentRoutingId">Routing identifier of the parent</param>
        /// <param name="traceSource">Trace source for this instance</param>
        public FunctionEventSourceHost(int eventRoutingId, int parentRoutingId, PRIRORA.Severity.SeverityTraceSource traceSource)
            : base(eventRoutingId, parentRoutingId, traceSource)
        {
        }

        /// <summary>
        ///     Logger name for tracing for this instance
        /// </summary>
        protected override string DebugTracableTypeName
        {
            get
            {
                return
                    TypeName;
            }
        }

        /// <summary>
        ///     If it is currently rebuilding, update the internal state.
        /// </summary>
        protected override void Update()
        {
            // Dropping the previous listeners first keeps repeated updates from stacking duplicate
            // controls and duplicate handler subscriptions.
            Destroy();

            base.Update();

            lock (m_lock)
            {
                // A null id, zero regularity or zero location counts as unconfigured, so no
                // controls are created and the status is left as it was.
                if (m_functionId != null && m_functionId.Regularity != 0 &&
                    m_functionId.Location != 0)
                {
                    var startRegular = m_functionId.Regular;

                    var regulars = m_ignoreRegular
                        ? AssignerRegularityHelper.AllRegulars(m_functionId.Regularity)
                        : new[] {startRegular};

                    foreach (var regular in regulars)
                    {
                        // With m_ignoreRegular each listened id is a copy of m_functionId with
                        // only Regular replaced; otherwise the configured id is used as is.
                        var functionId = m_ignoreRegular
                            ? new NetworkFunctionId(
                                m_functionId.Name,
                                m_functionId.Regularity,
                                regular,
                                m_functionId.Index, m_functionId.Location)
                            : m_functionId;

                        // The regular is appended to the control name so the controls for
                        // different regulars get distinct names, while all share this source's
                        // routing ids.
                        var eventAssignerControl =
                            new EventAssignerControl(
                                new ControlId(
                                    TypeName + regular,
                                    AssignerRegularity.UnaryAssignerControl,
                                    m_eventRoutingId,
                                    m_parentRoutingId));

                        // The handler is attached before AssignById so any display update raised
                        // by the assignment itself is not missed.
                        eventAssignerControl.DisplayChanged += OnDisplayChanged;
                        Assigner.TheAssigner.AssignById(eventAssignerControl, functionId,
                            m_functionId.Location);

                        // Kept so Destroy can later unsubscribe and release every control created
                        // here.
                        m_listenerControls.Add(eventAssignerControl);
                    }
                }
            }
        }

        /// <summary>
        ///     Remove event handlers and cleanup
        /// </summary>
        public override void Destroy()
        {
            lock (m_lock)
            {
                // Each control is unsubscribed before PrepareForDestroy so no display change
                // reaches this source after teardown starts.
                foreach (var listenerControl in m_listenerControls)
                {
                    listenerControl.DisplayChanged -= OnDisplayChanged;
                    listenerControl.PrepareForDestroy();
                }

                // Active ids are cleared together with the controls so ids from old controls
                // cannot keep the status True after a rebuild; the status itself is not reset
                // here.
                m_activeControls.Clear();
                m_listenerControls.Clear();
            }

            base.Destroy();
        }

        /// <summary>
        ///     Update state when the display of a listened control changes
        /// </summary>
        /// <param name="sender">The control whose display changed, or this source when testing</param>
        /// <param name="args">The new display value</param>
        private void OnDisplayChanged(object sender, ValueEventArgs args)
        {
            var LedEvent = args as LedValueEventArgs;
            var source = sender as AssignableControl;

            // Arguments that are not LedValueEventArgs count as inactive, as does a LED status of
            // Off.
            var active = LedEvent != null && LedEvent.LedStatus != LedStatus.Off;

            // Senders that are neither an AssignableControl nor this source are ignored.
            if (source != null)
                lock (m_lock)
                {
                    // Removing before re-adding keeps at most one entry per control id. For
                    // example, with two lit controls the count is 2; one turning off leaves 1, so
                    // the status stays True.
                    m_activeControls.Remove(source.Id);

                    if (active) m_activeControls.Add(source.Id);

                    SetCurrentStatus(m_activeControls.Count > 0
                        ? BoolValueEventArgs.True
                        : BoolValueEventArgs.False);
                }
            else if (sender is FunctionEventSourceHost)
                SetCurrentStatus(active ? BoolValueEventArgs.True : BoolValueEventArgs.False);
        }

        public override void InvokeTest(bool on)
        {
            // Passing this as sender routes the call to the test branch of OnDisplayChanged rather
            // than the per-control tracking.
            OnDisplayChanged(this, on ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }

        /// <summary>
        ///     Restore state from memento.
        /// </summary>
        /// <param name="memento">The memento.</param>
        /// <param name="owner">Event that owns this object</param>
        public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner)
        {
            base.ConfigureFromMemento(memento, owner);
            var functionMemento = memento as FunctionEventSourceHostMemento;
            if (functionMemento != null)
            {
                m_functionId = functionMemento.FunctionId;
                m_displayName = functionMemento.DisplayName;
                m_ignoreRegular = functionMemento.IgnoreRegular;

                // Listeners are rebuilt only when the memento is of this source's type; other
                // mementos leave the current configuration untouched.
                UpdateIfAllowed();
            }
        }

        /// <summary>
        ///     Configure from given event module settings
        /// </summary>
        /// <param name="args">Event module settings</param>
        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            base.ConfigureFromEventArgs(args, owner);
            var settings = args as FunctionEventSourceSettingsValueEventArgs;
            if (settings != null)
            {
                m_functionId = settings.FunctionId;
                m_displayName = settings.DisplayName;
                m_ignoreRegular = settings.IgnoreRegular;

                // As with mementos, a rebuild happens only for function settings args.
                UpdateIfAllowed();
            }
        }

        /// <summary>
        ///     Get save memento.
        /// </summary>
        /// <returns>The memento.</returns>
        public override EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            // Unlike CollateEventArgs, the memento omits IsEnabled and the current status.
            return new FunctionEventSourceHostMemento(m_eventRoutingId, m_parentRoutingId, m_functionId,
                m_displayName, m_ignoreRegular, SourceStatusIsIgnored, SourceIsEventTally);
        }

        /// <summary>
        ///     Collate up configuration of this event into a command
        /// </summary>
        /// <returns>Network command</returns>
        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new FunctionEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled,
                CurrentStatusBool, m_functionId, m_displayName, m_ignoreRegular, SourceStatusIsIgnored,
                SourceIsEventTally);
        }

        [ProtoContract]
        public class FunctionEventSourceHostMemento : EventSourceHostMemento
        {
            #region Member variables

            /// <summary>
            /// The function id is stored as its separate parts in fields 1 to 5 and rebuilt by the
            /// FunctionId property.
            /// </summary>
            [ProtoMember(1)] private readonly string m_name;

            [ProtoMember(2)] private readonly AssignerRegularity m_regularity;

            [ProtoMember(3)] private readonly int m_regular;

            [ProtoMember(4)] private readonly int m_index;

            [ProtoMember(5)] private readonly AssignerFunctionLocation m_location;

            [ProtoMember(6)] private readonly string m_displayName;

            [ProtoMember(7)] private readonly bool m_ignoreRegular;

            #endregion

            #region Construction

            // Default constructor for deserialization
            public FunctionEventSourceHostMemento()
            {
            }

            public FunctionEventSourceHostMemento(int eventRoutingId, int parentRoutingId, NetworkFunctionId functionId, string displayName, bool ignoreRegular,
                bool sourceStatusIsIgnored, bool sourceIsEventTally) :
                base(
                    eventRoutingId,
                    parentRoutingId,
                    sourceStatusIsIgnored,
                    sourceIsEventTally)
            {
                // A null function id is stored as a null name with zeroed parts, so FunctionId
                // returns null after a round trip and the source stays unconfigured.
                m_name = functionId?.Name;
                m_regularity = functionId?.Regularity ?? 0;
                m_regular = functionId?.Regular ?? 0;
                m_index = functionId?.Index ?? 0;
                m_location = functionId?.Location ?? 0;
                m_displayName = displayName;
                m_ignoreRegular = ignoreRegular;
            }

            #endregion
            public NetworkFunctionId FunctionId
            {
                get
                {
                    // A null name is the marker for no function id, regardless of the other stored
                    // parts.
                    if (m_name == null)
                        return null;
                    // Each read builds a new NetworkFunctionId from the stored parts.
                    return new NetworkFunctionId(
                        m_name,
                        m_regularity,
                        m_regular,
                        m_index, m_location);
                }
            }

            public string DisplayName
            {
                get { return m_displayName; }
            }

            public bool IgnoreRegular
            {
                get { return m_ignoreRegular; }
            }
        }
    }
}
