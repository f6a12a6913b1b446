/*
 * Fires an input action, chosen by a cue unique ID and an input action index, when the event's
 * status turns true. Build looks the action up through the event manager's IOActionProvider and
 * caches it in m_inputAction. Fire calls it only while the current status is a true
 * BoolValueEventArgs. Configure, mementos and settings args all set the two IDs, with a rebuild
 * only when they change, and a duplicate has its target cleared to 0 and 0.
 */
using System;
using System.Linq;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.UtilsLib;
using ProtoBuf;

namespace EventManagement
{
    internal class CueEventDestinationHost : EventDestinationHost
    {
        #region Private Members
        protected int m_cueUniqueId;
        protected int m_inputActionIndex;
        /// <summary>
        /// This holds the result of the last Build and stays null when there is no provider or no
        /// match.
        /// </summary>
        protected InputAction m_inputAction;
        #endregion Private Members

        #region Constructor
        public CueEventDestinationHost(int eventRoutingId, int parentRoutingId, SeverityTraceSource trace) : 
            base(eventRoutingId, parentRoutingId, trace)
        {
            // Both IDs start at 0, so a later Configure with 0 and 0 changes nothing and causes no
            // Build.
            m_cueUniqueId = 0;
            m_inputActionIndex = 0;
        }
        #endregion Constructor

        #region Getters

        public int CueUniqueId
        {
            get { return m_cueUniqueId; }
        }

        public int InputActionIndex
        {
            get { return m_inputActionIndex; }
        }
        #endregion Getters

        #region DestinationControl Builder

        protected InputAction FindInputAction()
        {
            // Without a provider the lookup is skipped and null is returned, which makes Fire do
            // nothing.
            if (Singleton<EventManager>.Instance.IOActionProvider != null)
            {
                return Singleton<EventManager>.Instance.IOActionProvider.FindInputAction(m_cueUniqueId, m_inputActionIndex);
            }

            return null;
        }

        public override void Build()
        {
            Destroy();

            base.Build();
            
            // The action is looked up once per Build, so changes on the provider side are seen
            // only after the next rebuild.
            m_inputAction = FindInputAction();
        }
        #endregion DestinationControl Builder

        #region Firing Behavior
        protected override void Fire()
        {
            if (m_inputAction != null)
            {
                // On starts false, so a status that is not boolean is handled like false.
                bool On = false;

                if (CurrentStatus is BoolValueEventArgs)
                {
                    On = (CurrentStatus as BoolValueEventArgs).BoolValue;
                }

                // Only a true status fires the action, while false sends nothing, because there is
                // no off action.
                if (On)
                {
                    m_inputAction.Fire(null);
                }
            }
        }
        #endregion Firing Behavior
        #region Memento Data
        public void Configure(int cueUniqueId, int inputActionIndex)
        {
            // Changing either ID triggers a reconfigure, and Build then calls Destroy once more
            // before it looks up the new action.
            if (m_cueUniqueId != cueUniqueId || m_inputActionIndex != inputActionIndex)
            {
                Destroy();

                m_cueUniqueId = cueUniqueId;
                m_inputActionIndex = inputActionIndex;
                Build();
            }
        }

        /// <summary>
        /// Restore settings from a memento object.
        /// </summary>
        /// <param name="memento">Memento object to restore from</param>
        /// <param name="owner">Parent Event</param>
        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
        {
            CueEventDestinationHostMemento m = memento as CueEventDestinationHostMemento;
            if (m != null)
            {
                Configure(m.CueUniqueId, m.InputActionIndex);
            }
        }

        /// <summary>
        /// Restore settings from event args.
        /// </summary>
        /// <param name="args">Event Args to restore from</param>
        /// <param name="owner">Parent Event</param>
        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            var eventArgs = args as CueEventDestinationSettingsValueEventArgs;
            if (eventArgs != null)
            {
                Configure(eventArgs.CueUniqueId, eventArgs.InputActionIndex);
            }
        }

        /// <summary>
        /// Creates a new memento object containing the critical internal data
        /// that needs to be saved externally.
        /// </summary>
        /// <returns>New memento object</returns>
        public override EventModuleHostMemento CreateMemento()
        {
            // The memento holds only the routing IDs and the two target IDs, and m_inputAction is
            // found again by Build after a restore.
            return new CueEventDestinationHostMemento(m_eventRoutingId, m_parentRoutingId, m_cueUniqueId, m_inputActionIndex);
        }

        /// <summary>
        /// Converts the internal data of this Event into EventArgs.  This
        /// is used for sending commands to remote executables.
        /// </summary>
        /// <returns>Command EventArgs containing Event parameters</returns>
        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new CueEventDestinationSettingsValueEventArgs(
                eventRoutingId: m_eventRoutingId,
                eventParentRoutingId: m_parentRoutingId,
                cueUniqueId: m_cueUniqueId,
                inputActionIndex: m_inputActionIndex);
        }

        /// <summary>
        /// Creates an event args that represents this event for the purpose of
        /// duplicating that event.
        /// </summary>
        /// <returns>Command EventArgs for the duplicate</returns>
        public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
        {
            // A duplicate starts with no target, so its Build finds nothing until it is
            // configured.
            return new CueEventDestinationSettingsValueEventArgs(
                eventRoutingId: m_eventRoutingId,
                eventParentRoutingId: m_parentRoutingId,
                cueUniqueId: 0, // Clear Destination
                inputActionIndex: 0);
        }

        /// <summary>
        /// Tags 1 and 2 identify the serialized IDs, and renumbering them breaks reading of earlier
        /// saved mementos.
        /// </summary>
        [ProtoContract]
        public class CueEventDestinationHostMemento : EventDestinationHostMemento
        {
            [ProtoMember(1)]
            private readonly int m_cueUniqueId;

            [ProtoMember(2)]
            private readonly int m_inputActionIndex;
            public CueEventDestinationHostMemento()
            {
            }
            public CueEventDestinationHostMemento(int eventRoutingId, int parentRoutingId, int cueUniqueId, int inputActionIndex) : base(eventRoutingId, parentRoutingId)
            {
                this.m_cueUniqueId = cueUniqueId;
                this.m_inputActionIndex = inputActionIndex;
            }

            public int CueUniqueId
            {
                get { return m_cueUniqueId; }
            }

            public int InputActionIndex
            {
                get { return m_inputActionIndex; }
            }
        }
        #endregion Memento Data
    }
}
