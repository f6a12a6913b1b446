/*
 * Links an event destination to an input action found by cue id and input action index, and fires
 * that action when the event's status turns true. The action is looked up once, in Build, through
 * the event manager's IO action provider and kept in m_inputAction. SetCue rebuilds only when the
 * cue or index changes, and both the memento path and the settings-args path go through it. The
 * nested memento stores the two numbers for protobuf-net.
 */
using ProtoBuf;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.EventManagement;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.NetworkTypes.Events;

namespace EventManagement
{
    internal class CueEventDestinationHost : EventDestinationHost
    {
        /// <summary>
        /// Starts at 0, as does the index; SetCue(0, 0) on a fresh host therefore does not build,
        /// and m_inputAction stays null.
        /// </summary>
        protected int m_cueUniqueId;

        protected int m_inputActionIndex;

        /// <summary>
        /// Null when there is no provider or the lookup finds nothing; Fire then does nothing.
        /// </summary>
        protected InputAction m_inputAction;

        public CueEventDestinationHost(int eventRoutingId, int parentRoutingId, SeverityTraceSource traceSource) 
            : base(eventRoutingId, parentRoutingId, traceSource)
        {
            this.m_cueUniqueId = 0;
            this.m_inputActionIndex = 0;
        }

        public int CueUniqueId => m_cueUniqueId;

        public int InputActionIndex => m_inputActionIndex;

        protected InputAction FindInputAction()
        {
            // Returns null without a lookup when the event manager has no IO action provider.
            return Singleton<EventManager>.Instance.IOActionProvider != null ? Singleton<EventManager>.Instance.IOActionProvider.FindInputAction(m_cueUniqueId, m_inputActionIndex) : null;
        }

        public override void Build()
        {
            Destroy();
            base.Build();
            // Resolved here rather than in Fire, so a provider that appears later is used only
            // after the next Build.
            m_inputAction = FindInputAction();
        }

        protected override void Fire()
        {
            if(m_inputAction != null)
            {
                // A status that is not BoolValueEventArgs counts as false.
                bool on = false;
                if(CurrentStatus is BoolValueEventArgs)
                {
                    on = (CurrentStatus as BoolValueEventArgs).BoolValue;
                }
                // Only the true state fires the action; false does nothing, so there is no release
                // counterpart.
                if (on)
                {
                    m_inputAction.Fire(null);
                }
            }
        }

        public void SetCue(int cueUniqueId, int inputActionIndex)
        {
            // Unchanged values skip the rebuild, keeping the already resolved action.
            if(m_cueUniqueId != cueUniqueId || m_inputActionIndex != inputActionIndex)
            {
                Destroy();
                m_cueUniqueId = cueUniqueId;
                m_inputActionIndex = inputActionIndex;
                this.Build();
            }
        }

        public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner)
        {
            CueEventDestinationHostMemento from = memento as CueEventDestinationHostMemento;
            if (from != null)
            {
                SetCue(from.CueUniqueId, from.InputActionIndex);
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            CueEventDestinationSettingsValueEventArgs cueEventDestinationSettingsValueEventArgs = args as CueEventDestinationSettingsValueEventArgs;
            if (cueEventDestinationSettingsValueEventArgs != null)
            {
                SetCue(cueEventDestinationSettingsValueEventArgs.CueUniqueId, cueEventDestinationSettingsValueEventArgs.InputActionIndex);
            }
        }

        public override EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            return new CueEventDestinationHostMemento(m_eventRoutingId, this.m_parentRoutingId, m_cueUniqueId, m_inputActionIndex);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new CueEventDestinationSettingsValueEventArgs(m_eventRoutingId, this.m_parentRoutingId, m_cueUniqueId, m_inputActionIndex);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
        {
            // Duplicates get cue 0 and index 0, so they are not linked to this host's input
            // action.
            return new CueEventDestinationSettingsValueEventArgs(m_eventRoutingId, this.m_parentRoutingId, 0, 0);
        }

        [ProtoContract]
        public class CueEventDestinationHostMemento : EventDestinationHostMemento
        {
            /// <summary>
            /// Wire tags for protobuf-net; renumbering breaks reading stored mementos.
            /// </summary>
            [ProtoMember(1)]
            private readonly int cueUniqueId;

            [ProtoMember(2)]
            private readonly int inputActionIndex;

            public CueEventDestinationHostMemento()
            {

            }

            public CueEventDestinationHostMemento(int eventRoutingId, int parentRoutingId, int cueUniqueId, int inputActionIndex) 
                : base(eventRoutingId, parentRoutingId)
            {
                this.cueUniqueId = cueUniqueId;
                this.inputActionIndex = inputActionIndex;
            }

            public int CueUniqueId => cueUniqueId;

            public int InputActionIndex => inputActionIndex;
        }
    }
}
