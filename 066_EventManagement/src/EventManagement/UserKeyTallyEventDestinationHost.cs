/*
 * Destination host in which every member does nothing. Build, Update, Fire and both configuration
 * methods have empty bodies. CreateMemento, CollateEventArgs and CollateEventArgsForDuplication
 * all return null. Its memento type is still registered as subtype 104 of
 * EventDestinationHostMemento and carries a user key id under tag 1, so such mementos can still be
 * deserialized.
 */
using System;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes.Events;

namespace EventManagement
{
    /// <summary>
    /// Obsolete Event Destination Host that does nothing.
    /// </summary>
    class UserKeyTallyEventDestinationHost : EventDestinationHost
    {
        [ProtoBuf.ProtoContract]
        public class UserKeyTallyEventDestinationHostMemento : EventDestinationHostMemento
        {
            [ProtoBuf.ProtoMember(1)]
            private readonly int m_userKeyId;

            public UserKeyTallyEventDestinationHostMemento() { }

            public UserKeyTallyEventDestinationHostMemento(int eventRoutingId, int destinationRoutingId, int userKeyId)
                : base(eventRoutingId, destinationRoutingId)
            {
                m_userKeyId = userKeyId;
            }

            public int UserKeyId
            {
                get
                {
                    return m_userKeyId;
                }
            }
        };

        /// <summary>
        /// The Obsolete attribute makes any use of this constructor produce a compiler warning. The
        /// host is created with routing ids of zero for both the Event and the destination.
        /// </summary>
        [Obsolete("UserKeyTallyEventDestinationHost isn't used anymore")]
        public UserKeyTallyEventDestinationHost()
            : base(0, 0, null)
        {
        }

        protected override string DebugTracableTypeName
        {
            get
            {
                return "UserKeyTallyEventDestinationHost";
            }
        }

        public override void Build()
        {

        }

        /// <summary>
        /// Update is overridden with an empty body, so the base trace message is not written
        /// either.
        /// </summary>
        protected override void Update()
        {

        }

        /// <summary>
        /// Because Fire does nothing, status changes and InvokeTest have no effect for this host.
        /// </summary>
        protected override void Fire(System.EventArgs forceStatusArgs = null)
        {

        }

        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner, bool isFromFileImport)
        {

        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {

        }

        public override EventModuleHostMemento CreateMemento()
        {
            // Callers get no snapshot for this host.
            return null;
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return null;
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
        {
            // This is overridden separately from CollateEventArgs, so duplication also yields
            // null.
            return null;
        }
    }
}
