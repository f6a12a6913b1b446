/*
 * Lights an LED from boolean events. Build looks up an EventTriggerAssignerFunction for the stored
 * target routing id through the EventManager singleton, and Fire sends LED On for true and Off for
 * false to its displays. The target id starts as the constructor's first argument and is replaced
 * by configuration from a memento or from settings event args, each of which rebuilds at once. For
 * duplication, this event's own routing id is reported as the target instead of the stored one.
 */
using ProtoBuf;
using PRIRORA.EventManagement;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;

namespace EventManagement
{
    /// <summary>
    /// Sets an LED via an assigner function according to its value upon receiving an Event
    /// (its value is mapped to a boolean value similar to an emitter. If the emitter
    /// produces a non-discrete value X, then the corresponding user key destination will be
    /// lit like "PUSH EMITTER.X==ON").
    /// </summary>
    class MenuHelperActivityService : EventDestinationHost
    {
        #region Member Variables (Private)

        /// <summary>
        /// Target routing id; zero or a negative value means no function is looked up.
        /// </summary>
        private int lastLock = 0;
        /// <summary>
        /// Function found by Build; it is null until then, after Destroy, or when the id is not
        /// positive, and Fire then does nothing.
        /// </summary>
        private EventTriggerAssignerFunction outputCache = null;

        #endregion // Member Variables (Private)

        #region Constructors

        public MenuHelperActivityService(int categoryHeader, int containerInstance)
            : base(categoryHeader, containerInstance)
        {
            // The first constructor argument, also passed to the base constructor, seeds the
            // target id.
            this.lastLock = categoryHeader;
        }

        #endregion // Constructors

        #region EventDestinationHost Methods

        public override void Build()
        {
            base.Build();

            // The function is looked up whenever a positive id is set.
            if (this.lastLock > 0)
            {
                outputCache = (Singleton<EventManager>.Instance).EditDriveAndClonePane(lastLock);
            }
            else if (outputCache != null && this.lastLock <= 0)
            {
                outputCache = null;
            }
        }

        public override void Destroy()
        {
            outputCache = null;

            base.Destroy();
        }

        #endregion // EventDestinationHost Methods

        #region EventDestinationHost Interface Methods

        protected override void Fire()
        {
            if(CurrentStatus is BoolValueEventArgs)
            {
                bool value = (CurrentStatus as BoolValueEventArgs).BoolValue;
                // Without a looked-up function the event is dropped.
                if (outputCache != null)
                {
                    outputCache.SendToDisplays(value ? 
                        LedValueEventArgs.On : LedValueEventArgs.Off);
                }
            }
        }

        public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento,
            Event owner)
        {
            DriveDictionaryActivityService castedMemento =
                memento as DriveDictionaryActivityService;
            if(castedMemento != null)
            {
                // Only the target id is restored; Build then replaces the looked-up function to
                // match it.
                lastLock = castedMemento.DisconnectAction;
                Build();                
            }
        }

        public override void ConfigureFromEventArgs(
            EventModuleSettingsValueEventArgs args, Event owner)
        {
            UserKeyTallyEventDestinationSettingsValueEventArgs castedArgs =
                args as UserKeyTallyEventDestinationSettingsValueEventArgs;
            if(castedArgs != null)
            {
                lastLock = castedArgs.TargetEventRoutingId;
                
                Build();
            }
        }

        public override EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            return new DriveDictionaryActivityService(m_eventRoutingId, m_parentRoutingId, lastLock);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new UserKeyTallyEventDestinationSettingsValueEventArgs(m_eventRoutingId,
                m_parentRoutingId, lastLock);
        }

        /// <summary>
        /// Unlike CollateEventArgs, this names this event's own routing id as the target rather
        /// than the stored target id.
        /// </summary>
        public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
        {
            return new UserKeyTallyEventDestinationSettingsValueEventArgs(m_eventRoutingId,
                m_parentRoutingId, m_eventRoutingId);
        }

        #endregion // EventDestinationHost Interface Methods

        #region DriveDictionaryActivityService

        /// <summary>
        /// Protobuf form holding only the target id, as member 1.
        /// </summary>
        [ProtoContract]
        public class DriveDictionaryActivityService : EventDestinationHostMemento
        {
            [ProtoMember(1)]
            private readonly int pathCollection;

            public DriveDictionaryActivityService()
            {
            }

            public DriveDictionaryActivityService(int categoryHeader, int containerInstance,
                int logCount)
                : base(categoryHeader, containerInstance)
            {
                this.pathCollection = logCount;
            }

            public int DisconnectAction
            {
                get { return pathCollection; }
            }
        }

        #endregion // DriveDictionaryActivityService
    }
}
