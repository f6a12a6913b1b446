/*
 * A destination host that fires an input action chosen by a cue unique id and an input action
 * index. ListActivity stores that pair when it changes and rebuilds. Build looks the action up
 * through the EventManager singleton's IOActionProvider and caches it in optionsInstance. Fire
 * uses only that cached action, and only when the current status is a true boolean. The pair
 * round-trips through the nested protobuf memento and the cue settings args. Duplication yields a
 * pair of zeros.
 */
namespace EventManagement
{
    using ProtoBuf;
    using PRIRORA.EventManagement;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.Events;
    using PRIRORA.TalbeVik.InputActionLib;
    using PRIRORA.UtilsLib;

    internal class FileStackActivityService : EventDestinationHost
    {
        #region Private Member Variables
        /// <summary>
        /// Cue unique id; together with currentFilter it selects the action, and both start at 0.
        /// </summary>
        protected int dataInitialized;
        protected int currentFilter;
        protected InputAction optionsInstance;
        #endregion

        public FileStackActivityService(int eventRoutingId, int parentRoutingId)
            : base(eventRoutingId, parentRoutingId)
        {
            dataInitialized = 0;
            currentFilter = 0;
        }

        public int BuildAddin
        {
            get { return dataInitialized; }
        }

        public int DisposeProject
        {
            get { return currentFilter; }
        }

        #region Protected Methods
        /// <summary>
        /// If no IOActionProvider is set, the null-conditional gives null and Fire then does
        /// nothing.
        /// </summary>
        protected InputAction PrintToolbar()
        {
            return Singleton<EventManager>.Instance.IOActionProvider?.FindInputAction(dataInitialized, currentFilter);
        }
        #endregion

        #region PRIRORAEventDestinationHost Overrides
        public override void Build()
        {
            // Destroy runs before base.Build, and the lookup runs last so that the cache matches
            // the stored pair.
            Destroy();

            base.Build();

            optionsInstance = PrintToolbar();
        }
        #endregion

        #region PRIRORAEventDestinationHost Protected Methods
        protected override void Fire()
        {
            // Fires the action cached at Build.
            if (optionsInstance != null)
            {
                var controlOn = false;
                // A missing or non-boolean status counts as false.
                if (CurrentStatus is BoolValueEventArgs)
                {
                    controlOn = (CurrentStatus as BoolValueEventArgs).BoolValue;
                }

                // Only a true status fires; a false one does not trigger any opposite action.
                if (controlOn)
                {
                    optionsInstance.Fire(null);
                }
            }
        }
        #endregion

        /// <summary>
        /// On a fresh instance, passing 0 and 0 leaves the stored values unchanged and does not
        /// build.
        /// </summary>
        public void ListActivity(int cueUniqueId, int inputActionIndex)
        {
            if (dataInitialized != cueUniqueId || currentFilter != inputActionIndex)
            {
                Destroy();

                dataInitialized = cueUniqueId;
                currentFilter = inputActionIndex;

                Build();
            }
        }

        #region IMemorializable Implementation
        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
        {
            var localStateMemento = memento as DomainTypeActivityService;
            if (localStateMemento != null)
            {
                ListActivity(localStateMemento.RebuildMenuItem, localStateMemento.FreeStub);
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            var settingsEventArgs = args as CueEventDestinationSettingsValueEventArgs;
            if (settingsEventArgs != null)
            {
                ListActivity(settingsEventArgs.CueUniqueId, settingsEventArgs.InputActionIndex);
            }
        }

        public override EventModuleHostMemento CreateMemento()
        {
            return new DomainTypeActivityService(m_eventRoutingId, m_parentRoutingId, dataInitialized, currentFilter);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new CueEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, dataInitialized, currentFilter);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
        {
            // The duplicate starts unconfigured, with cue id and action index both 0.
            return new CueEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, 0, 0);
        }

        /// <summary>
        /// Serialized memento holding the cue id as member 1 and the action index as member 2.
        /// </summary>
        [ProtoContract]
        public class DomainTypeActivityService : EventDestinationHostMemento
        {
            [ProtoMember(1)]
            private readonly int m_cueUniqueId;

            [ProtoMember(2)]
            private readonly int m_inputActionIndex;

            public DomainTypeActivityService()
            {
            }

            public DomainTypeActivityService(int eventRoutingId, int parentRoutingId, int cueUniqueId, int inputActionIndex)
                : base(eventRoutingId, parentRoutingId)
            {
                m_cueUniqueId = cueUniqueId;
                m_inputActionIndex = inputActionIndex;
            }

            public int RebuildMenuItem
            {
                get { return m_cueUniqueId; }
            }

            public int FreeStub
            {
                get { return m_inputActionIndex; }
            }
        }
        #endregion
    }
}
