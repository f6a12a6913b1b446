/*
 * Fires an input action when the event fires with a true status. The action is found through the
 * EventManager's IOActionProvider by cue unique id and input action index. Update looks it up
 * again after tearing down the previous setup, and SetCue changes the ids and asks for an update.
 * The cue ids round-trip through DeploymentTreeDriveConverter mementos and cue settings event
 * args.
 */
using System;
using ProtoBuf;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.UtilsLib;

namespace EventManagement
{
    class SelectionScopeDriveConverter : EventDestinationHost
    {
        #region Constructors

        public SelectionScopeDriveConverter(int eventId, int parentId, SeverityTraceSource trace)
            : base(eventId, parentId, trace)
        {
            // Cue id 0 and index 0 are the starting values, and the same values are given to
            // duplicates.
            m_cueUniqueId = 0;
            m_cueInputActionIndex = 0;
        }

        #endregion

        #region Properties
        protected override string DebugTracableTypeName { get { return "CueInputActionEventDestinationHost"; } }

        #endregion

        #region EventModuleHost

        protected int m_cueUniqueId;
        public int CueUniqueId { get { return m_cueUniqueId; } }

        protected int m_cueInputActionIndex;
        public int CueInputActionIndex { get { return m_cueInputActionIndex; } }

        protected InputAction m_inputAction;

        protected InputAction GetInputAction()
        {
            // With no provider there is no action, and Fire then does nothing.
            if (Singleton<EventManager>.Instance.IOActionProvider != null)
            {
                return Singleton<EventManager>.Instance.IOActionProvider.FindInputAction(m_cueUniqueId, m_cueInputActionIndex);
            }
            return null;
        }

        protected override void Update()
        {
            Destroy();

            base.Update();
            // Looked up after the base update, so the cached action follows the current cue ids.
            m_inputAction = GetInputAction();
        }

        protected override void Fire(EventArgs forceStatusArgs = null)
        {
            if (m_inputAction != null)
            {
                var switchOn = false;
                var args = (forceStatusArgs ?? CurrentStatus) as BoolValueEventArgs;
                if (args != null)
                {
                    switchOn = args.BoolValue;
                }

                // Only a true status fires, and the action gets no argument; a false status, or
                // one that is not a BoolValueEventArgs, does nothing.
                if (switchOn)
                {
                    m_inputAction.Fire(null);
                }
            }
        }

        public void SetCue(int cueUniqueId, int cueInputActionIndex)
        {
            // If the ids are unchanged, the teardown and update are skipped; otherwise teardown
            // happens before the ids change.
            if (m_cueUniqueId != cueUniqueId || m_cueInputActionIndex != cueInputActionIndex)
            {
                Destroy();

                m_cueUniqueId = cueUniqueId;
                m_cueInputActionIndex = cueInputActionIndex;

                UpdateIfAllowed();
            }
        }

        public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner, bool isFromFileImport)
        {
            var mem = memento as DeploymentTreeDriveConverter;
            if (mem != null)
            {
                // Imported files keep the current cue; only mementos that are not from a file
                // import apply their stored cue.
                if (!isFromFileImport)
                {
                    SetCue(mem.CueUniqueId, mem.InputActionIndex);
                }
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            base.ConfigureFromEventArgs(args, owner);
            var arg = args as CueEventDestinationSettingsValueEventArgs;

            if (arg != null)
            {
                SetCue(arg.CueUniqueId, arg.InputActionIndex);
            }
        }

        public override EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            return new DeploymentTreeDriveConverter(m_eventRoutingId, m_parentRoutingId, m_cueUniqueId, m_cueInputActionIndex);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new CueEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled, CurrentStatusBool, m_cueUniqueId, m_cueInputActionIndex);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
        {
            // Duplicates get cue 0 and index 0 rather than this host's cue.
            return new CueEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled, CurrentStatusBool, 0, 0);
        }

        #endregion

        #region Nested Types

        /// <summary>
        /// Protobuf memento holding the cue unique id (tag 1) and input action index (tag 2). The
        /// tags must not change for stored data to read back, and the empty constructor serves
        /// deserialisation.
        /// </summary>
        [ProtoContract]
        public class DeploymentTreeDriveConverter : EventDestinationHostMemento
        {
            public DeploymentTreeDriveConverter()
            {
            }

            public DeploymentTreeDriveConverter(int eventId, int parentId, int cueUniqueId, int inputActionIndex) : base(eventId, parentId)
            {
                this.m_cueUniqueId = cueUniqueId;
                this.m_inputActionIndex = inputActionIndex;
            }

            [ProtoMember(1)]
            private readonly int m_cueUniqueId;
            public int CueUniqueId { get { return m_cueUniqueId; } }

            [ProtoMember(2)]
            private readonly int m_inputActionIndex;
            public int InputActionIndex { get { return m_inputActionIndex; } }
        }
        #endregion
    }
}
