/*
 * Hosts an event destination that fires an input action. The action is looked up from the event
 * manager's I/O action provider by a cue unique id and an input action index. CopyToolbar stores
 * new ids and rebuilds only when either one changes. Build caches the looked-up action, so Fire
 * does not search again and runs that action only when the current status is a boolean true.
 * Mementos and settings args round-trip both ids, and duplication args reset them to zero.
 */
using ProtoBuf;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.Utils;
using PRIRORA.UtilsLib;

namespace EventManagement
{
    internal class ServerDictionaryMemoryResolver : EventDestinationHost
    {
        /// <summary>
        /// Protobuf field 1 holds the cue unique id and field 2 the input action index; renumbering
        /// them stops stored mementos from reading back correctly.
        /// </summary>
        [ProtoContract]
        public class ActionProviderMemoryResolver : EventDestinationHostMemento
        {
            [ProtoMember(1)]
            private readonly int cueUniqueId;
            [ProtoMember(2)]
            private readonly int inputActionIndex;

            /// <summary>
            /// Gives the protobuf serialiser a constructor to create the instance with before it
            /// sets the members.
            /// </summary>
            public ActionProviderMemoryResolver()
            {
            }

            public ActionProviderMemoryResolver(int eventRoutingId, int parentRoutingId, int cueUniqueId, int inputActionIndex)
                : base(eventRoutingId, parentRoutingId)
            {
                this.cueUniqueId = cueUniqueId;
                this.inputActionIndex = inputActionIndex;
            }

            public int SearchPlugin
            {
                get { return cueUniqueId; }
            }

            public int ExtractClient
            {
                get { return inputActionIndex; }
            }
        }

        protected int rootGenerator;
        protected int currentNode;
        /// <summary>
        /// The action cached by the last Build. It is null when no provider was set or the lookup
        /// returned null, and Fire then does nothing.
        /// </summary>
        protected InputAction variableToken = null;

        public ServerDictionaryMemoryResolver(int eventRoutingId, int parentRoutingId)
            : base(eventRoutingId, parentRoutingId)
        {
            rootGenerator = 0;
            currentNode = 0;
        }

        public int BuildCondition
        {
            get { return rootGenerator; }
        }

        public int UpdateView
        {
            get { return currentNode; }
        }

        /// <summary>
        /// Returns null when the singleton event manager has no provider, so a host built before a
        /// provider exists keeps a null action until Build runs again.
        /// </summary>
        protected InputAction PrintPlugin()
        {
            if (Singleton<EventManager>.Instance.IOActionProvider != null)
            {
                return Singleton<EventManager>.Instance.IOActionProvider.FindInputAction(rootGenerator, currentNode);
            }
            return null;
        }

        public override void Build()
        {
            Destroy();
            base.Build();
            // Fire uses the cached lookup.
            variableToken = PrintPlugin();
        }

        protected override void Fire()
        {
            if (variableToken != null)
            {
                // A non-boolean status counts as false, so only a true boolean status fires the
                // action; for example, a false status does nothing.
                bool executeIterator = false;
                if (CurrentStatus is BoolValueEventArgs)
                {
                    executeIterator = (CurrentStatus as BoolValueEventArgs).BoolValue;
                }
                if (executeIterator)
                {
                    variableToken.Fire(null);
                }
            }
        }

        public void CopyToolbar(int cueUniqueId, int inputActionIndex)
        {
            // Repeating the same ids keeps the cached action, while a change in either id
            // re-resolves the action against the new cue and index.
            if (rootGenerator != cueUniqueId || currentNode != inputActionIndex)
            {
                Destroy();
                rootGenerator = cueUniqueId;
                currentNode = inputActionIndex;
                Build();
            }
        }

        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
        {
            ActionProviderMemoryResolver actionProviderMemento = memento as ActionProviderMemoryResolver;
            if (actionProviderMemento != null)
            {
                CopyToolbar(actionProviderMemento.SearchPlugin, actionProviderMemento.ExtractClient);
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            CueEventDestinationSettingsValueEventArgs actionProviderArgs = args as CueEventDestinationSettingsValueEventArgs;
            if (actionProviderArgs != null)
            {
                CopyToolbar(actionProviderArgs.CueUniqueId, actionProviderArgs.InputActionIndex);
            }
        }

        public override EventModuleHostMemento CreateMemento()
        {
            return new ActionProviderMemoryResolver(m_eventRoutingId, m_parentRoutingId, rootGenerator, currentNode);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new CueEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, rootGenerator, currentNode);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
        {
            // Duplicates start with both ids at zero, so the copy does not point at this host's
            // action.
            return new CueEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, 0, 0);
        }
    }
}
