/*
 * Fires a cue's input action when a boolean event status is on. SetCue takes the cue and registry
 * numbers from a memento or from settings args, and these select the action. Build asks the
 * EventManager's IOActionProvider for that action and caches the result. Fire calls the cached
 * action with a null argument only when the status is a true BoolValueEventArgs. Mementos and
 * settings args carry the same two numbers, and duplication resets both to 0.
 */
using ProtoBuf;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.UtilsLib;

namespace EventManagement
{
    internal class CueEventDestinationHost : EventDestinationHost
    {
        #region Private Member Variables
        protected int m_cue;
        protected int m_registry;
        /// <summary>
        /// Null until Build runs, and also null when there is no provider or the lookup returns
        /// null; Fire then does nothing.
        /// </summary>
        protected InputAction m_ioAction;
        #endregion Private Member Variables

        #region Constructors
        public CueEventDestinationHost(int routingId,
                                        int parentRoutingId,
                                        SeverityTraceSource logger) :
            base(routingId, parentRoutingId, logger)
        {
            // Both start at 0, the same values a duplicate is given.
            m_cue = 0;
            m_registry = 0;
        }
        #endregion Constructors

        #region Public Properties
        /// <summary>
        /// Returns the Cue
        /// </summary>
        public int Cue => m_cue;

        /// <summary>
        /// Returns the Registry.
        /// </summary>
        public int Registry => m_registry;
        #endregion Public Properties

        #region Configure/Create Memento/Duplicate

        /// <summary>
        /// Returns the InputAction associated with this cue event destination.
        /// </summary>
        /// <returns>The InputAction.</returns>
        protected InputAction GetInputAction()
        {
            // With no provider registered, the lookup is skipped and null is returned.
            if (Singleton<EventManager>.Instance.IOActionProvider != null)
            {
                return Singleton<EventManager>.Instance.IOActionProvider.FindInputAction(m_cue, m_registry);
            }
            else
            {
                return null;
            }
        }

        public override void Build()
        {
            Destroy();
            base.Build();
            // The action is looked up once per Build and cached, so a later change in the provider
            // is not seen until Build or SetCue runs again.
            m_ioAction = GetInputAction();
        }

        #endregion

        #region Memento Classes

        [ProtoContract]
        public class CueEventDestinationHostMemento : EventDestinationHostMemento
        {
            /// <summary>
            /// Protobuf tags 1 and 2 identify these fields in stored data and must not change if
            /// older mementos are to read back.
            /// </summary>
            [ProtoMember(1)] private readonly int m_cue;
            [ProtoMember(2)] private readonly int m_registry;

            // required by protobuf
            public CueEventDestinationHostMemento()
            {
            }

            public CueEventDestinationHostMemento(int routingId, int parentRoutingId, int cue, int registry)
                : base(routingId, parentRoutingId)
            {
                m_cue = cue;
                m_registry = registry;
            }

            public int Cue => m_cue;


            public int Registry => m_registry;
        }
        #endregion
        #region EventFiring

        /// <summary>
        /// Take whatever action is associated with this object.
        /// </summary>
        protected override void Fire()
        {
            if (m_ioAction != null)
            {
                // A status that is not BoolValueEventArgs counts as off, so only a true boolean
                // fires; an off status sends nothing.
                bool on = false;
                if (CurrentStatus is BoolValueEventArgs)
                {
                    on = (CurrentStatus as BoolValueEventArgs).BoolValue;
                }
                if (on)
                {
                    m_ioAction.Fire(null);
                }
            }
        }
        #endregion

        /// <summary>
        /// Assign the CUE to associate with this cue event destination.
        /// </summary>
        /// <param name="cue">CUE.</param>
        /// <param name="registry">Registry.</param>
		public void SetCue(int cue, int registry)
        {
            // Only a changed pair triggers the rebuild, which looks the action up again; Build
            // also calls Destroy itself, so Destroy runs twice on this path.
            if (m_cue != cue || m_registry != registry)
            {
                Destroy();
                m_cue = cue;
                m_registry = registry;
                Build();
            }
        }

        #region IEventListener Implementation

        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
        {
            CueEventDestinationHostMemento typedMemento = memento as CueEventDestinationHostMemento;
            if (typedMemento != null)
            {
                // A memento of another type is ignored and leaves the current cue in place.
                SetCue(typedMemento.Cue, typedMemento.Registry);
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            var eventArgs = args as CueEventDestinationSettingsValueEventArgs;
            if (eventArgs != null)
            {
                // CueUniqueId becomes the cue and InputActionIndex becomes the registry.
                SetCue(eventArgs.CueUniqueId, eventArgs.InputActionIndex);
            }
        }

        public override EventModuleHostMemento CreateMemento()
        {
            return new CueEventDestinationHostMemento(m_eventRoutingId, m_parentRoutingId, m_cue, m_registry);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new CueEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, m_cue, m_registry);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
        {
            // A duplicate gets cue and registry 0 instead of a copy of this destination's numbers.
            return new CueEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, 0, 0);
        }
        #endregion
    }
}
