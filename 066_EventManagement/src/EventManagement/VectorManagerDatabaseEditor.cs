using ProtoBuf;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace EventManagement
{
    /// <summary>
    /// Event host for <see cref="EventTriggerAssignerFunction"/>s.
    /// </summary>
    ///
    internal class VectorManagerDatabaseEditor
        : EventDestinationHost
    {
        #region Variables

        ///
        /// <summary>
        /// Routing ID of the target event.
        /// </summary>
        ///
        private int targetEventRoutingId;

        ///
        /// <summary>
        /// Function of the target event.
        /// </summary>
        ///
        private EventTriggerAssignerFunction targetFunction;

        #endregion

        #region Constructors

        public VectorManagerDatabaseEditor(int eventRoutingId, int parentRoutingId, SeverityTraceSource traceSource)
            : base(eventRoutingId, parentRoutingId, traceSource)
        {
            // By default the target is this event's own routing ID.
            targetEventRoutingId = eventRoutingId;
        }

        #endregion

        #region Methods

        ///
        /// <summary>
        /// Performs building operations
        /// </summary>
        ///
        public override void Build()
        {
            base.Build();

            // The target function is looked up for a positive ID; a non-positive ID clears any
            // held target.
            if (targetEventRoutingId > 0)
            {
                targetFunction = Singleton<EventManager>.Instance.DeployConnection(targetEventRoutingId);
            }
            else if (targetFunction != null && targetEventRoutingId <= 0)
            {
                targetFunction = null;
            }
        }

        public override void Destroy()
        {
            targetFunction = null;
            base.Destroy();
        }

        ///
        /// <summary>
        /// Performs any logic that should occur when the EventListener fires.
        /// </summary>
        ///
        protected override void Fire()
        {
            if (CurrentStatus is BoolValueEventArgs)
            {
                var boolVar = (CurrentStatus as BoolValueEventArgs).BoolValue;

                if (targetFunction != null)
                {
                    // The active state lights the target's displays and the inactive state turns
                    // them off; with no resolved target, nothing happens.
                    targetFunction.SendToDisplays(boolVar ? LedValueEventArgs.On : LedValueEventArgs.Off);
                }
            }
        }

        ///
        /// <summary>
        /// Reconfigures this object from an immutable memento.
        /// </summary>
        /// <param name="memento"></param>
        /// <param name="owner"></param>
        ///
        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
        {
            var hostMemento = memento as OptionsInfoDatabaseEditor;
            if (hostMemento != null)
            {
                targetEventRoutingId = hostMemento.CloneComponent;

                Build();
            }
        }

        ///
        /// <summary>
        /// Configures this object from event args.
        /// </summary>
        /// <param name="args"></param>
        ///
        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            var destinationSettings = args as UserKeyTallyEventDestinationSettingsValueEventArgs;
            if (destinationSettings != null)
            {
                targetEventRoutingId = destinationSettings.TargetEventRoutingId;

                Build();
            }
        }

        public override EventModuleHostMemento CreateMemento()
        {
            return new OptionsInfoDatabaseEditor(m_eventRoutingId, m_parentRoutingId, targetEventRoutingId);
        }

        public override EventModuleSettingsValueEventArgs
            CollateEventArgs()
        {
            return new UserKeyTallyEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, targetEventRoutingId);
        }

        ///
        /// <summary>
        /// Overriden to provide custom behavior.  When duplicating the event will default to the final sibling (the duplicated event).
        /// GPIOs will never feedback to other GPIO siblings, however other event types such as Key Tallies may.
        /// Therefore, need to circumvent the logic that prevents feedback from going to common index values.
        /// </summary>
        /// <returns></returns>
        public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
        {
            // For duplication, the target points at this event's own routing ID instead of the
            // stored target, so the duplicate gives tally feedback about itself.
            return new UserKeyTallyEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId,
                m_eventRoutingId);
        }

        #endregion

        #region Nested type: OptionsInfoDatabaseEditor

        ///
        /// <summary>
        /// Immutable memento containing key tally event host state.
        /// </summary>
        ///
        [ProtoContract]
        public class OptionsInfoDatabaseEditor : EventDestinationHostMemento
        {
            #region Variables

            ///
            /// <summary>
            /// Routing ID of the target event.
            /// </summary>
            ///
            [ProtoMember(1)]
            private readonly int targetEventRoutingId;

            #endregion

            public OptionsInfoDatabaseEditor()
            {
            }

            public OptionsInfoDatabaseEditor(int eventRoutingId, int parentRoutingId, int targetEventRoutingId)
                : base(eventRoutingId, parentRoutingId)
            {
                this.targetEventRoutingId = targetEventRoutingId;
            }

            public int CloneComponent
            {
                get { return targetEventRoutingId; }
            }
        }

        #endregion
    }
}
