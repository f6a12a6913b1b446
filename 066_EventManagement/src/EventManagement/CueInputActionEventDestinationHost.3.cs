/*
 * Fires a cue input action when an event's boolean status is true. The host is configured with a
 * cue unique id and an input action index, through SetInputAction, a memento or settings event
 * args. Build looks the action up through the event manager's action provider and caches it, and
 * Fire uses the cached action. The settings are reported back through CreateMemento and the
 * Collate methods.
 */
namespace EventManagement
{
    using PRIRORA.EventManagement;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes.Events;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.Events;
    using PRIRORA.TalbeVik.InputActionLib;
    using PRIRORA.UtilsLib;
    using PRIRORA.RalneRen.Platform;
    using PRIRORA.Severity;
    using ProtoBuf;

    internal class CueInputActionEventDestinationHost : EventDestinationHost
    {
        protected int m_cueUniqueId;
        protected int m_inputActionIndex;
        protected InputAction m_inputAction;

        public CueInputActionEventDestinationHost(int eventRoutingId, int parentRoutingId, SeverityTraceSource trace) : base(eventRoutingId, parentRoutingId, trace)
        {
            // A fresh host holds 0 and 0, so setting that same pair later changes nothing and
            // triggers no Build.
            m_cueUniqueId = 0;
            m_inputActionIndex = 0;
        }

        protected override string DebugTracableTypeName => "CueInputActionEventDestinationHost";

        public int CueUniqueId => m_cueUniqueId;

        public int InputActionIndex => m_inputActionIndex;

        protected InputAction FindInputAction()
        {
            // Yields null when the event manager has no action provider, and Fire then does
            // nothing.
            return Singleton<EventManager>.Instance.IOActionProvider?.FindInputAction(m_cueUniqueId, m_inputActionIndex);
        }

        public override void Build()
        {
            Destroy();
            base.Build();
            // The action is looked up once per build; Fire uses this cached action.
            m_inputAction = FindInputAction();
        }

        protected override void Fire()
        {
            if (m_inputAction != null)
            {
                bool e = false;
                // A status that is not boolean counts as false; only true fires the action, and
                // false does nothing.
                if (CurrentStatus is BoolValueEventArgs)
                {
                    e = (CurrentStatus as BoolValueEventArgs).BoolValue;
                }
                if (e)
                {
                    m_inputAction.Fire(null);
                }
            }
        }

        public void SetInputAction(int cueUniqueId, int inputActionIndex)
        {
            // Only a changed pair releases the module and rebuilds it, which looks the action up
            // again.
            if (m_cueUniqueId != cueUniqueId || m_inputActionIndex != inputActionIndex)
            {
                Destroy();
                m_cueUniqueId = cueUniqueId;
                m_inputActionIndex = inputActionIndex;
                Build();
            }
        }

        public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner)
        {
            // Mementos of any other type are ignored.
            if (memento is CueInputActionEventDestinationHostMemento e)
            {
                SetInputAction(e.CueUniqueId, e.InputActionIndex);
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            base.ConfigureFromEventArgs(args, owner);
            // The base settings are applied before the cue and action are set.
            if (args is CueEventDestinationSettingsValueEventArgs e)
            {
                SetInputAction(e.CueUniqueId, e.InputActionIndex);
            }
        }

        public override EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            return new CueInputActionEventDestinationHost.CueInputActionEventDestinationHostMemento(m_eventRoutingId, m_parentRoutingId, m_cueUniqueId, m_inputActionIndex);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new CueEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled, CurrentStatusBool, m_cueUniqueId, m_inputActionIndex);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
        {
            // A duplicate keeps the enabled state and status but points at cue 0 and action index
            // 0.
            return new CueEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled, CurrentStatusBool, 0, 0);
        }

        /// <summary>
        /// Serialized settings; the ProtoMember numbers tie each field to stored data.
        /// </summary>
        [ProtoContract]
        public class CueInputActionEventDestinationHostMemento : EventDestinationHostMemento
        {
            [ProtoMember(1)]
            private readonly int m_cueUniqueId;

            [ProtoMember(2)]
            private readonly int m_inputActionIndex;

            /// <summary>
            /// The serializer needs this constructor to create the object before it fills the
            /// fields.
            /// </summary>
            public CueInputActionEventDestinationHostMemento()
            {
            }

            public CueInputActionEventDestinationHostMemento(int eventRoutingId, int parentRoutingId, int cueUniqueId, int inputActionIndex) : base(eventRoutingId, parentRoutingId)
            {
                m_cueUniqueId = cueUniqueId;
                m_inputActionIndex = inputActionIndex;
            }

            public int CueUniqueId => m_cueUniqueId;

            public int InputActionIndex => m_inputActionIndex;
        }

    }
}
