/*
 * Fires an input action, chosen by cue unique id and input action index, when an event's boolean
 * status is true. Update runs teardown and the base update, then looks the action up through the
 * event manager's IOActionProvider and caches the result in m_inputAction. Fire uses only that
 * cached reference, so a new id or index takes effect only after an update has run. Settings come
 * from SetInputAction, a memento or settings args, and are reported back through CreateMemento and
 * CollateEventArgs.
 */
using ProtoBuf;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.UtilsLib;
using System;

namespace EventManagement
{
    internal class CueInputActionEventDestinationHost : EventDestinationHost
    {
        protected int m_cueUniqueId;

        protected int m_inputActionIndex;

        /// <summary>
        /// Cached lookup result. It is null when there is no provider or the provider finds
        /// nothing, and then Fire does nothing.
        /// </summary>
        protected InputAction m_inputAction;

        public CueInputActionEventDestinationHost(int eventRoutingId, int parentRoutingId, SeverityTraceSource trace) : base(eventRoutingId, parentRoutingId, trace)
        {
            m_cueUniqueId = 0;
            m_inputActionIndex = 0;
        }

        protected override string DebugTracableTypeName
        {
            get
            {
                return "CueInputActionEventDestinationHost";
            }
        }

        public int CueUniqueId
        {
            get
            {
                return m_cueUniqueId;
            }
        }

        public int InputActionIndex
        {
            get
            {
                return m_inputActionIndex;
            }
        }

        /// <summary>
        /// Returns null instead of failing when the event manager has no IOActionProvider.
        /// </summary>
        protected InputAction FindInputAction()
        {
            if (Singleton<EventManager>.Instance.IOActionProvider != null)
            {
                return Singleton<EventManager>.Instance.IOActionProvider.FindInputAction(m_cueUniqueId, m_inputActionIndex);
            }
            return null;
        }

        protected override void Update()
        {
            Destroy();
            base.Update();
            // Re-resolving after the base update keeps the cached action matched to the current
            // cue id and index.
            m_inputAction = FindInputAction();
        }

        /// <summary>
        /// Only a true boolean status fires the action. False, a non-boolean status or a missing
        /// action does nothing, and nothing is sent when the status goes back to false.
        /// </summary>
        protected override void Fire(EventArgs forceStatusArgs = null)
        {
            if ((object)m_inputAction != null)
            {
                bool on = false;
                var status = (forceStatusArgs ?? CurrentStatus) as BoolValueEventArgs;
                if ((object)status != null)
                {
                    on = status.BoolValue;
                }
                if (on)
                {
                    m_inputAction.Fire(null);
                }
            }
        }

        public void SetInputAction(int cueUniqueId, int inputActionIndex)
        {
            if (m_cueUniqueId != cueUniqueId || m_inputActionIndex != inputActionIndex)
            {
                // Teardown runs before the new ids are stored, so the old setting is torn down
                // even if UpdateIfAllowed does not run an update.
                Destroy();
                m_cueUniqueId = cueUniqueId;
                m_inputActionIndex = inputActionIndex;
                UpdateIfAllowed();
            }
        }

        /// <summary>
        /// Other memento types are ignored, and the same id pair again causes no update.
        /// </summary>
        public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner)
        {
            var cueMemento = memento as CueInputActionEventDestinationHostMemento;
            if ((object)cueMemento != null)
            {
                SetInputAction(cueMemento.CueUniqueId, cueMemento.InputActionIndex);
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            base.ConfigureFromEventArgs(args, owner);
            var cueArgs = args as CueEventDestinationSettingsValueEventArgs;
            if ((object)cueArgs != null)
            {
                SetInputAction(cueArgs.CueUniqueId, cueArgs.InputActionIndex);
            }
        }

        public override EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            return new CueInputActionEventDestinationHostMemento(m_eventRoutingId, m_parentRoutingId, m_cueUniqueId, m_inputActionIndex);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new CueEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled, CurrentStatusBool, m_cueUniqueId, m_inputActionIndex);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
        {
            // A duplicate keeps enabled and status but gets 0 for both cue id and input action
            // index.
            return new CueEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled, CurrentStatusBool, 0, 0);
        }

        /// <summary>
        /// ProtoMember tags 1 and 2 hold the cue id and input action index.
        /// </summary>
        [ProtoContract]
        public class CueInputActionEventDestinationHostMemento : EventDestinationHostMemento
        {
            [ProtoMember(1)]
            private readonly int m_cueUniqueId;

            [ProtoMember(2)]
            private readonly int m_inputActionIndex;

            public CueInputActionEventDestinationHostMemento()
            {
            }

            public CueInputActionEventDestinationHostMemento(int eventRoutingId, int parentRoutingId, int cueUniqueId, int inputActionIndex) : base(eventRoutingId, parentRoutingId)
            {
                m_cueUniqueId = cueUniqueId;
                m_inputActionIndex = inputActionIndex;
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
    }
}
