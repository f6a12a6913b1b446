/*
 * Hosts an event destination that fires an input action chosen by a cue unique id and an input
 * action index. BuildDrive and both Configure methods store this pair and rebuild the host. Build
 * looks the action up through the EventManager's IOActionProvider and caches it. Fire invokes the
 * cached action only when the current status is a true Boolean. The nested memento saves the pair
 * for protobuf.
 */
using ProtoBuf;
using PRIRORA.AssignerLib;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.UtilsLib;

namespace EventManagement
{
    class DriveSettingsEditorSerializer : EventDestinationHost
    {
        #region Attributes

        /// <summary>
        /// The cue unique id; 0 until the host is configured.
        /// </summary>
        protected int valuesPosition;
        /// <summary>
        /// The input action index within the cue; 0 until the host is configured.
        /// </summary>
        protected int uriCache;

        /// <summary>
        /// The action found by the last Build, or null when the lookup found none or no provider
        /// exists.
        /// </summary>
        protected InputAction queryHeader;

        #endregion

        #region Construction and Initialization

        public DriveSettingsEditorSerializer(int p_eventRoutingId, int p_parentRoutingId, SeverityTraceSource log)
            :
            base(p_eventRoutingId, p_parentRoutingId, log)
        {
            valuesPosition = 0;
            uriCache = 0;
        }

        #endregion

        #region Properties

        protected override string DebugTracableTypeName
        {
            get { return "CueInputActionEventDestinationHost"; }
        }

        public int ReplaceCondition
        {
            get { return valuesPosition; }
        }

        public int CleanSolution
        {
            get { return uriCache; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns null when the EventManager has no IOActionProvider, and Build then leaves the
        /// host without an action.
        /// </summary>
        protected InputAction TestAction()
        {
            var n = Singleton<EventManager>.Instance;

            return (n.IOActionProvider != null)
                ? n.IOActionProvider.FindInputAction(
                    valuesPosition, uriCache)
                : null;
        }

        public override void Build()
        {
            Destroy();

            base.Build();

            // Fire uses the cached action.
            queryHeader = TestAction();
        }

        protected override void Fire()
        {
            // A null action, left by a failed lookup, makes Fire do nothing.
            if (queryHeader != null)
            {
                var l = false;

                if (CurrentStatus is BoolValueEventArgs)
                {
                    l = (CurrentStatus as BoolValueEventArgs).BoolValue;
                }

                // Only a true Boolean status fires the action; a false status or a non-Boolean
                // status is ignored.
                if (l)
                {
                    queryHeader.Fire( null);
                }
            }
        }

        public void BuildDrive(int p_cueUniqueId,
            int p_inputActionIndex)
        {
            // Rebuilds only when the cue id or the index changes; for example, calling again with
            // the current values 3 and 1 keeps the cached action.
            if (valuesPosition != p_cueUniqueId ||
                uriCache != p_inputActionIndex)
            {
                // Teardown happens while the old ids are still stored; Build then calls Destroy a
                // second time.
                Destroy();

                valuesPosition = p_cueUniqueId;
                uriCache = p_inputActionIndex;

                Build();
            }
        }

        #region Configuration

        public override void ConfigureFromMemento(
            EventModuleHostMemento memento, Event owner)
        {
            var m = memento as ProjectContextEditorSerializer;
            if (m != null)
            {
                BuildDrive(m.SplitOptions,
                    m.CopyReference);
            }
        }

        public override void ConfigureFromEventArgs(
            EventModuleSettingsValueEventArgs args, Event owner)
        {
            base.ConfigureFromEventArgs(args, owner);

            var s = args as CueEventDestinationSettingsValueEventArgs;
            if (s != null)
            {
                BuildDrive(s.CueUniqueId,
                    s.InputActionIndex);
            }
        }

        public override EventModuleHostMemento CreateMemento()
        {
            return new ProjectContextEditorSerializer(m_eventRoutingId, m_parentRoutingId,
                valuesPosition, uriCache);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new CueEventDestinationSettingsValueEventArgs(
                m_eventRoutingId, m_parentRoutingId, IsEnabled, CurrentStatusBool, valuesPosition, uriCache);
        }

        public override EventModuleSettingsValueEventArgs
            CollateEventArgsForDuplication()
        {
            // A duplicate keeps the enable state and status but starts with cue id 0 and index 0
            // instead of pointing at this host's action.
            return new CueEventDestinationSettingsValueEventArgs(
                m_eventRoutingId, m_parentRoutingId, IsEnabled, CurrentStatusBool, 0, 0);
        }

        #endregion

        #endregion

        /// <summary>
        /// Protobuf memento of the cue unique id and input action index as members 1 and 2;
        /// ConfigureFromMemento reads them back.
        /// </summary>
        [ProtoContract]
        public class ProjectContextEditorSerializer : EventDestinationHostMemento
        {
            [ProtoMember(1)] private readonly int m_cueUniqueId;

            [ProtoMember(2)] private readonly int m_inputActionIndex;

            public ProjectContextEditorSerializer()
            {}

            public ProjectContextEditorSerializer(int p_eventRoutingId, int p_parentRoutingId,
                int p_cueUniqueId, int p_inputActionIndex) : base(p_eventRoutingId, p_parentRoutingId)
            {
                m_cueUniqueId = p_cueUniqueId;
                m_inputActionIndex = p_inputActionIndex;
            }

            public int SplitOptions
            {
                get { return m_cueUniqueId; }
            }

            public int CopyReference
            {
                get { return m_inputActionIndex; }
            }
        }
    }
}
