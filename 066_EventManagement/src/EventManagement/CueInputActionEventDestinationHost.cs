/*
 * Connects an event destination to one input action, identified by a cue id and an input action
 * index, and fires that action when the event status is true. SetInputAction is reached from a
 * memento or from settings args. It records the pair, tears down the old state and asks for a
 * rebuild. Update then looks the action up again through the EventManager's IOActionProvider and
 * caches it for Fire. CreateMemento and CollateEventArgs write the same pair back out, and the
 * nested memento carries it through protobuf.
 */
using PRIRORA.EventManagement;
using static PRIRORA.EventManagement.EventModuleHost;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.TalbeVik.InputActionLib;
using System;
using ProtoBuf;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace EventManagement
{
    internal class CueInputActionEventDestinationHost : EventDestinationHost
    {
        #region Fields
        /// <summary>
        /// Holds 0 from the constructor until SetInputAction stores a different pair. Together with
        /// m_inputActionIndex, it is the key passed to the provider lookup.
        /// </summary>
        protected int m_cueUniqueId;
        protected int m_inputActionIndex;
        /// <summary>
        /// Cached result of FindInputAction from the last Update. It is null when there is no
        /// provider or the lookup found nothing, and Fire then does nothing.
        /// </summary>
        protected InputAction m_inputAction;
        #endregion

        #region Properties
        protected override string DebugTracableTypeName
        {
            get { return "CueInputActionEventDestinationHost"; }
        }

        public int CueUniqueId
        {
            get { return m_cueUniqueId; }
        }

        public int InputActionIndex
        {
            get { return m_inputActionIndex; }
        }
        #endregion

        #region Constructors
        public CueInputActionEventDestinationHost(int eventRoutingId, int parentRoutingId, SeverityTraceSource traceSource)
            : base(eventRoutingId, parentRoutingId, traceSource)
        {
            m_cueUniqueId = 0;
            m_inputActionIndex = 0;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns null without a lookup when the EventManager has no IOActionProvider. Otherwise
        /// it returns whatever the provider gives for the current cue id and index.
        /// </summary>
        protected InputAction FindInputAction()
        {
            if (Singleton<EventManager>.Instance.IOActionProvider != null)
                return Singleton<EventManager>.Instance.IOActionProvider.FindInputAction(m_cueUniqueId, m_inputActionIndex);

            return null;
        }
        #endregion
        #region EventDestinationHost Methods
        /// <summary>
        /// Destroy runs before the base update and the lookup. The cached action is replaced on
        /// every Update rather than kept from an earlier pair.
        /// </summary>
        protected override void Update()
        {
            Destroy();

            base.Update();

            m_inputAction = FindInputAction();
        }

        protected override void Fire(EventArgs forceStatusArgs = null)
        {
            if (m_inputAction != null)
            {
                var onOff = false;

                var args = forceStatusArgs ?? CurrentStatus as BoolValueEventArgs;
                var argsBool = args as BoolValueEventArgs;
                if (argsBool != null)
                    onOff = argsBool.BoolValue;

                // Only a true status fires the action, with null input data. A false status, or
                // args that are not BoolValueEventArgs, leave the action untouched.
                if (onOff)
                    m_inputAction.Fire((InputDataEventArgs)null);
            }
        }

        public void SetInputAction(int cueUniqueId, int inputActionIndex)
        {
            // Acts only when either value differs. For example, calling (5, 2) while already
            // holding (5, 2) skips Destroy and the rebuild entirely.
            if (m_cueUniqueId != cueUniqueId || m_inputActionIndex != inputActionIndex)
            {
                // Tears down state tied to the old pair before the ids change.
                Destroy();
                m_cueUniqueId = cueUniqueId;
                m_inputActionIndex = inputActionIndex;

                UpdateIfAllowed();
            }
        }

        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner, bool isFromFileImport)
        {
            var mem = memento as CueInputActionEventDestinationHostMemento;
            // Mementos from a file import are ignored, so an imported event keeps its current cue
            // and input action.
            if (mem != null && !isFromFileImport)
            {
                SetInputAction(mem.CueUniqueId, mem.InputActionIndex);
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            base.ConfigureFromEventArgs(args, owner);

            var newArgs = args as CueEventDestinationSettingsValueEventArgs;
            if (newArgs != null)
            {
                SetInputAction(newArgs.CueUniqueId, newArgs.InputActionIndex);
            }
        }

        public override EventModuleHostMemento CreateMemento()
        {
            return new CueInputActionEventDestinationHostMemento(m_eventRoutingId, m_parentRoutingId, m_cueUniqueId, m_inputActionIndex);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new CueEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled,
                                                                 CurrentStatusBool, m_cueUniqueId, m_inputActionIndex);
        }

        /// <summary>
        /// Unlike CollateEventArgs, this sends zero for both the cue id and the input action index
        /// instead of the current values.
        /// </summary>
        public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
        {
            return new CueEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled,
                                                                 CurrentStatusBool, 0, 0);
        }
        #endregion
        [ProtoContract]
        public class CueInputActionEventDestinationHostMemento : EventDestinationHostMemento
        {
            /// <summary>
            /// Protobuf tags 1 and 2 identify the two ids in stored data. Renumbering them would
            /// stop existing data from reading back into the right fields.
            /// </summary>
            [ProtoMember(1)]
            private readonly int m_cueUniqueId;
            [ProtoMember(2)]
            private readonly int m_inputActionIndex;

            public CueInputActionEventDestinationHostMemento()
            {
            }

            public CueInputActionEventDestinationHostMemento(int eventRoutingId, int parentRoutingId, int cueUniqueId, int inputActionIndex)
                : base(eventRoutingId, parentRoutingId)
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
