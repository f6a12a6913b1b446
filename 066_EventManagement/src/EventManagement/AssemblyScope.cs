/*
 * Holds a group number and a function number, looks them up as an InputAction through the
 * EventManager singleton's IOActionProvider when built, and fires that action when the current
 * status is a BoolValueEventArgs whose value is true. Configuration arrives as an ActionService
 * memento or as CueEventDestinationSettingsValueEventArgs, and both paths go through UncheckForm,
 * which rebuilds only when either number changes. CreateMemento and CollateEventArgs write the
 * same two numbers back out together with the routing ids. The action is looked up only in Build,
 * so a provider or action that appears later is not used until the next rebuild.
 */
using ProtoBuf;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.UtilsLib;

namespace EventManagement
{
    /// <summary>
    /// AVFEventDestinationHost
    /// </summary>
    internal class AssemblyScope : EventDestinationHost
    {
        #region Members
        /// <summary>
        /// Group number, passed as the first key to FindInputAction; it starts at 0 and changes
        /// only through UncheckForm.
        /// </summary>
        protected int m_cueGroupID;
        protected int m_cueID;
        /// <summary>
        /// Result of the last lookup; it stays null before the first Build or when nothing matches,
        /// and then Fire does nothing.
        /// </summary>
        protected InputAction m_inputAction;
        #endregion

        #region Construction
        /// <summary>
        /// Construct the EventDestinationHost that fires an AVF Cue.
        /// </summary>
        /// <param name="routingId">Routing Id.</param>
        /// <param name="uniqueId">User Unique Id.</param>
        public AssemblyScope(int routingId, int uniqueId) :
          base(routingId, uniqueId)
        {
            m_cueGroupID = 0;
            m_cueID = 0;
        }
        #endregion

        #region Properties
        /// <summary>
        /// AVF Group Number of the event to fire.
        /// </summary>
        public int ToggleControl
        {
            get { return m_cueGroupID; }
        }

        /// <summary>
        /// AVF Function Number of the event to fire.
        /// </summary>
        public int InsertSymbol
        {
            get { return m_cueID; }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Get the input action from the Event Manager's IO action provider.
        /// </summary>
        /// <returns>The input action - null if none is available.</returns>
        protected InputAction LoadActivity()
        {
            // Without a provider no lookup is tried and the cached action becomes null.
            if (Singleton<EventManager>.Instance.IOActionProvider != null)
            {
                return Singleton<EventManager>.Instance.IOActionProvider.FindInputAction(m_cueGroupID, m_cueID);
            }
            return null;
        }
        #endregion

        #region Destination functions
        /// <summary>
        /// Build the EventDestinationHost.
        /// </summary>
        public override void Build()
        {
            Destroy();
            base.Build();
            // The lookup reads the current group and function, so UncheckForm sets both fields
            // before it calls Build.
            m_inputAction = LoadActivity();
        }

        /// <summary>
        /// Fire the EventDestinationHost.
        /// </summary>
        protected override void Fire()
        {
            if (m_inputAction != null)
            {
                bool fire = false;
                // Any other status type, including null, leaves fire false, and a false BoolValue
                // also sends nothing.
                if (CurrentStatus is BoolValueEventArgs)
                {
                    fire = (CurrentStatus as BoolValueEventArgs).BoolValue;
                }
                if (fire)
                {
                    // The action found at build time is used here.
                    m_inputAction.Fire(null);
                }
            }
        }
        #endregion

        #region Event Actions
        public void UncheckForm(int group, int function)
        {
            // Equal values skip the rebuild: with 3 and 7 stored, a call with 3 and 7 does
            // nothing, while 3 and 8 updates the function and looks the action up again.
            if (m_cueGroupID != group || m_cueID != function)
            {
                Destroy();
                m_cueGroupID = group;
                m_cueID = function;
                Build();
            }
        }

        public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, PRIRORA.EventManagement.Event owner)
        {
            // A memento of any other type is ignored and the current numbers are kept.
            if (memento is ActionService)
            {
                var ac = memento as ActionService;
                UncheckForm(ac.PublishStub, ac.UnregisterXmlFile);
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args)
        {
            if (args is CueEventDestinationSettingsValueEventArgs)
            {
                var evs = args as CueEventDestinationSettingsValueEventArgs;
                UncheckForm(evs.CueUniqueId, evs.InputActionIndex);
            }
        }

        public override EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            // The group and function become the memento's first and second proto members, and
            // ConfigureFromMemento reads them back through PublishStub and UnregisterXmlFile.
            return new ActionService(m_eventRoutingId, m_parentRoutingId, m_cueGroupID, m_cueID);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            var evs = new CueEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, m_cueGroupID, m_cueID);
            return evs;
        }
        #endregion

        #region Serializable Class
        /// <summary>
        /// Serialized with protobuf-net, which uses the empty constructor when it creates an
        /// instance before filling the fields.
        /// </summary>
        [ProtoContract]
        public class ActionService : EventDestinationHostMemento
        {
            [ProtoMember(1)]
            private readonly int m_group;

            [ProtoMember(2)]
            private readonly int m_function;

            public ActionService()
            { }

            public ActionService(int routingId, int uniqueId, int group, int function)
              : base(routingId, uniqueId)
            {
                m_group = group;
                m_function = function;
            }

            public int PublishStub
            {
                get { return m_group; }
            }

            public int UnregisterXmlFile
            {
                get { return m_function; }
            }
        }
        #endregion
    }
}
